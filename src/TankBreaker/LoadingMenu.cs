/*
 * Loading panel whose status text MenuManager sets through SetText while MenuBase handles showing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TankBreaker
{
    public class LoadingMenu : MenuBase
    {
        [SerializeField]
        private Text _loadingText;

        public void SetText(string text)
        {
            _loadingText.text = text;
        }
    }
}
