/*
 * Invokes the UnityEvent assigned in the inspector on every 2D trigger enter, whatever collider
 * enters; no tag or layer filtering happens here.
 */
using ObveRio.Creator;
using UnityEngine;
using UnityEngine.Events;

namespace ObveRio.LinkedMask.Test
{
    public class TestTriggerAction: SGMonoBehaviour
    {
        [SerializeField] private UnityEvent onTriggerEnter;

        private void OnTriggerEnter2D(Collider2D other)
        {
            onTriggerEnter.Invoke();
        }
    }
}
