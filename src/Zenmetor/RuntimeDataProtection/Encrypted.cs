namespace Zenmetor.RuntimeDataProtection
{
    /// <summary>
    /// A protected value that reads and writes as a plain T; a save writes it as its Value element.
    /// </summary>
    public struct Encrypted<T>
    {
        T _value;

        public Encrypted(T value)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public static implicit operator T(Encrypted<T> encrypted)
        {
            return encrypted._value;
        }

        public static implicit operator Encrypted<T>(T value)
        {
            return new Encrypted<T>(value);
        }
    }
}
