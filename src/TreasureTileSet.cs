/*
 * A MonoBehaviour whose constructor, Start and Update contain no code, so it adds no state or
 * behaviour.
 */
using UnityEngine;

public class TreasureTileSet : MonoBehaviour
{
    public TreasureTileSet()
    {

    }

    void Start()
    {
    }

    void Update()
    {
    }
}
