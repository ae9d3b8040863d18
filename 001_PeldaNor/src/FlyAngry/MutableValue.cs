/*
 * Holds a value with a resettable default: Revert restores the default, and OverrideDefault
 * changes what Revert restores while leaving Value alone.
 */
namespace FlyAngry
{
    public class MutableValue<T>
    {
        private T _Default;
        public T Value { get; set; }
        public MutableValue(T defaultValue)
        {
            _Default = defaultValue;
            Value = defaultValue;
        }

        public void Revert()
        {
            Value = _Default;
        }

        public void OverrideDefault(T newDefault)
        {
            _Default = newDefault;
        }
    }
}
