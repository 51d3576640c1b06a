/*
 * Hands out single-bit tags by cycling 1 << index over 32 indices and skipping reserved tags. A
 * reserved tag stays out of the rotation until it is freed. MaskContains tests a tag against a
 * combined mask.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace WandWars {
  public static class SpellTags {
    const int maxTags = 32;
    private static int tagIndex = -1;
    private static List<int> reservedTags = new List<int>();
    public static int GetNewTag() {
      do {
        tagIndex = (tagIndex + 1) % maxTags;
      } while (reservedTags.Contains(1 << tagIndex));
      return (1 << tagIndex);
    }

    public static int GetAndReserveTag() {
      var tag = GetNewTag();
      reservedTags.Add(tag);
      return tag;
    }

    public static void FreeTag(int tag) {
      reservedTags.Remove(tag);
    }

    public static bool MaskContains(int mask, int tag) {
      return (mask & tag) != 0;
    }
  }
}
