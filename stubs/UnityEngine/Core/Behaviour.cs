// Stand-in for Unity's Behaviour (UnityEngine engine stand-in): a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool _enabled = true;

        internal override bool IsEnabled => _enabled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (_awoken && !_destroyed && gameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        EngineLoop.Enable(this);
                    }
                    else
                    {
                        EngineLoop.Disable(this);
                    }
                }
            }
        }

        internal void SetEnabledRaw(bool value) => _enabled = value;

        public bool isActiveAndEnabled => _enabled && _enabledState;
    }
}
