/*
 * Base for every menu panel: Show toggles the root object and ClickButton raises OnButton.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace TankBreaker
{
	public class MenuBase : MonoBehaviour
	{
        [SerializeField]
        protected RectTransform _root;

        public Action<MenuManager.BUTTON> OnButton;

        public virtual void Show(bool show)
        {
            _root.gameObject.SetActive (show);
        }

        public virtual void ClickButton (int button)
        {
            if (OnButton != null) {
                // Cast by enum position: 0 is PLAY, 16 is _3D, so reordering BUTTON remaps every
                // number.
                OnButton ((MenuManager.BUTTON)button);
            }
        }
	}
}
