using System;
using System.Collections;
using UnityEngine;

// Scales its transform through its nodes, one after another: to each node's Scale over the node's Duration.
public class TransformScaler : MonoBehaviour
{
    [Serializable]
    public class ScaleNode
    {
        public Vector3 Scale = Vector3.one;
        public float Duration;
    }

    public ScaleNode[] ScaleNodes;

    /// <summary>Runs the nodes from the first one, from the scale the transform has now.</summary>
    public void Scale()
    {
        // A second call restarts from the first node instead of running two sequences on one
        // transform.
        StopAllCoroutines();
        StartCoroutine(ScaleAsync());
    }

    private IEnumerator ScaleAsync()
    {
        foreach (ScaleNode node in ScaleNodes)
        {
            Vector3 from = transform.localScale;
            // Scaled frame time. A Duration of 0 or less skips the loop and sets the node's scale
            // at once.
            for (float elapsed = 0f; elapsed < node.Duration; elapsed += Time.deltaTime)
            {
                transform.localScale = Vector3.Lerp(from, node.Scale, elapsed / node.Duration);
                yield return null;
            }
            transform.localScale = node.Scale;
        }
    }
}
