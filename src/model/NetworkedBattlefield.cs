using System;

namespace model
{
    /// <summary>
    /// Tells listeners that a battlefield's lanes changed and that a unit was added to it.
    /// </summary>
    public abstract class NetworkedBattlefield
    {
        public event Action<NetworkedBattlefield> LanesChanged;
        public event Action UnitAdded;

        protected void OnLanesChanged()
        {
            LanesChanged?.Invoke(this);
        }

        protected void OnUnitAdded()
        {
            UnitAdded?.Invoke();
        }
    }
}
