/*
 * Opens the serialized URL through Application.OpenURL, for wiring to a UI event.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    public class OpenInBrowserButton : MonoBehaviour
    {
        [SerializeField] private string _url;
        
        public void OpenUrl()
        {
            Application.OpenURL(_url);
        }
    }
}
