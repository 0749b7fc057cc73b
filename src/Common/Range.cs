namespace Common
{
    using System;

    /// <summary>
    /// A range of comparable values, both ends included. Ranges compare by FromValue, then
    /// ToValue, and are equal when both values are.
    /// </summary>
    public class Range<T> : IComparable<Range<T>> where T : IComparable<T>
    {
        #region Properties

        private T _FromValue;
        public T FromValue
        {
            get { return _FromValue; }
            set { _FromValue = value; }
        }

        private T _ToValue;
        public T ToValue
        {
            get { return _ToValue; }
            set { _ToValue = value; }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Range()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Range(T fromValue, T toValue)
        {
            _FromValue = fromValue;
            _ToValue = toValue;
        }

        #region Public Methods

        /// <summary>
        /// True when the two ranges share any point, ends included.
        /// </summary>
        public bool OverlapWith(Range<T> other)
        {
            return _FromValue.CompareTo(other.ToValue) <= 0 && other.FromValue.CompareTo(_ToValue) <= 0;
        }

        /// <summary>
        /// The smallest range that covers both ranges.
        /// </summary>
        public Range<T> Union(Range<T> other)
        {
            T fromValue = _FromValue.CompareTo(other.FromValue) <= 0 ? _FromValue : other.FromValue;
            T toValue = _ToValue.CompareTo(other.ToValue) >= 0 ? _ToValue : other.ToValue;
            return new Range<T>(fromValue, toValue);
        }

        public int CompareTo(Range<T> other)
        {
            int result = _FromValue.CompareTo(other.FromValue);
            if (result != 0)
                return result;
            return _ToValue.CompareTo(other.ToValue);
        }

        public override bool Equals(object obj)
        {
            Range<T> other = obj as Range<T>;
            return other != null && CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_FromValue, _ToValue);
        }

        /// <summary>
        /// Gives "From-To", for example "45-67".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-{1}", _FromValue, _ToValue);
        }

        #endregion
    }
}
