/*
 * Hands out spell IDs 0 to 9999 and then wraps back to 0, so an ID is unique only within 10000
 * consecutive calls.
 */
namespace WandWars {

  public static class SpellIDs {
    const int maxIDs = 10000;
    private static int id = -1;
    public static int GetNewID() {
      id = (id + 1) % maxIDs;
      return id;
    }
  }
}
