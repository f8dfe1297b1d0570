namespace model
{
    /// <summary>
    /// The slots of one lane, null where a slot is empty.
    /// </summary>
    public class LaneState
    {
        private readonly UnitDef?[] _slots;

        public LaneState(UnitDef?[] slots)
        {
            _slots = slots;
        }

        public UnitDef? this[int slot] => _slots[slot];
    }
}
