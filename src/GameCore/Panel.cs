/*
 * Base class for UI panels. Show, Hide and HideInstant do nothing unless a subclass overrides
 * them.
 */
using UnityEngine;

namespace GameCore
{
    public class Panel : MonoBehaviour
    {
        public virtual void Show()
        {
        }

        public virtual void Hide()
        {
        }

        public virtual void HideInstant()
        {
        }
    }
}
