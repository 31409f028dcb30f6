/*
 * Implements a Bloom filter: a fixed-size bit array in which each inserted string sets
 * BitsPerEntry bit positions. A membership test can therefore report false positives, but not
 * false negatives for items inserted into the same array using the same hash key. Both insert_item
 * and contains_item get their positions from GetHashIndices. That method derives two 64-bit values
 * from the item, either by HMAC-MD5 or by parsing a 32-digit hex string, and combines them by
 * double hashing. The static helpers choose the array size and hash count for a target
 * false-positive rate before construction. Only the bit array is written to or read from disk.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

namespace BelbeVia
{
    public class BloomFilter : INotifyPropertyChanging, INotifyPropertyChanged, ICloneable
    {
        public Int64 TotalCount
        {
            get
            {
                return totalCount;
            }
            set
            {
                if (value != totalCount)
                {
                    OnPropertyChanging("TotalCount");

                    totalCount = value;

                    OnPropertyChanged("TotalCount");
                }
            }
        }
        private Int64 totalCount;

        public Int32 ArraySize
        {
            get
            {
                return arraySize;
            }
            set
            {
                if (value != arraySize)
                {
                    OnPropertyChanging("ArraySize");

                    arraySize = value;

                    OnPropertyChanged("ArraySize");
                }
            }
        }
        private Int32 arraySize;

        public Int32 BitsPerEntry
        {
            get
            {
                return bitsPerEntry;
            }
            set
            {
                if (value != bitsPerEntry)
                {
                    OnPropertyChanging("BitsPerEntry");

                    bitsPerEntry = value;

                    OnPropertyChanged("BitsPerEntry");
                }
            }
        }
        private Int32 bitsPerEntry;

        /// <summary>
        /// Keyed hash used to derive bit positions. The parameterless HMACMD5 constructor picks a
        /// random key, so two filters give the same positions for an item only when they share this
        /// object or its key. The setter compares by reference.
        /// </summary>
        public HMACMD5 Hash
        {
            get
            {
                return hash;
            }
            set
            {
                if (value != hash)
                {
                    OnPropertyChanging("Hash");

                    hash = value;

                    OnPropertyChanged("Hash");
                }
            }
        }
        private HMACMD5 hash;

        public BitArray BitArray
        {
            get
            {
                return bitArray;
            }
            set
            {
                if (value != bitArray)
                {
                    OnPropertyChanging("BitArray");

                    bitArray = value;

                    OnPropertyChanged("BitArray");
                }
            }
        }
        private BitArray bitArray;

        /// <summary>
        /// Leaves every field at its default value; Clone uses it and then sets each property
        /// itself.
        /// </summary>
        protected BloomFilter() { }

        public BloomFilter(Int32 arraySize, Int32 bitsPerEntry)
        {
            this.TotalCount = 0;
            this.ArraySize = arraySize;
            this.BitsPerEntry = bitsPerEntry;
            this.Hash = new HMACMD5();
            // All bits start cleared, and the array length equals ArraySize, which bounds every
            // index from GetHashIndices.
            this.BitArray = new BitArray(arraySize);
        }

        /// <summary>
        /// Compares only configuration and insert count, not the bits or the key, so two filters
        /// that received different items the same number of times are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var filter = obj as BloomFilter;

            if (filter == null)
                return false;

            if ((this.BitsPerEntry == filter.BitsPerEntry) && (this.ArraySize == filter.ArraySize) && (this.TotalCount == filter.TotalCount))
                return true;

            return false;
        }

        public void WriteBloomFilter(String filename)
        {
            Stream stream = File.Open(filename, FileMode.OpenOrCreate);

            var bf = new BinaryFormatter();

            // Only the bits are stored, not ArraySize, BitsPerEntry, TotalCount or the hash key. A
            // reader must be built with the same settings and key for lookups to match.
            bf.Serialize(stream, this.BitArray);
            stream.Close();
        }

        public void ReadBloomFilter(String filename)
        {
            Stream stream = File.Open(filename, FileMode.Open);

            var bf = new BinaryFormatter();
            // The binder resolves only BitArray's full type name; any other type named in the
            // stream makes deserialization throw SerializationException.
            bf.Binder = new BitArrayBinder();

            var bitArray = (BitArray)bf.Deserialize(stream);

            stream.Close();

            // ArraySize is left unchanged, so the loaded array's length can differ from it.
            this.BitArray = bitArray;
        }

        private sealed class BitArrayBinder : SerializationBinder
        {
            public override Type BindToType(String assemblyName, String typeName)
            {
                if (typeName == typeof(BitArray).FullName)
                    return typeof(BitArray);

                throw new SerializationException("Unexpected type in bloom filter file: " + typeName);
            }
        }

        /// <summary>
        /// Lazy iterator: the null check and hashing run on the first enumeration, not at the call.
        /// Position i is |(high + i*low) % ArraySize| for i = 1..BitsPerEntry, so each lies in
        /// 0..ArraySize-1. Example: high 10, low 3, ArraySize 7, two bits gives 13 % 7 = 6 and 16 %
        /// 7 = 2. With high -10, the remainders are -7 % 7 = 0 and -4 % 7 = -4, which Math.Abs
        /// turns into 4. A remainder's magnitude is below ArraySize, so Math.Abs cannot overflow.
        /// </summary>
        IEnumerable<int> GetHashIndices(String item)
        {
            if (item == null)
                throw new ApplicationException("Cannot check a null string");

            // High and low 64-bit values; a hex half whose first digit is 8 to F parses as a
            // negative number.
            Int64 highhash;
            Int64 lowhash;

            // a 32-character hex string is taken as an already computed hash and split into its two halves
            if ((item.Length != 32) || !Int64.TryParse(item.Substring(0, 16), System.Globalization.NumberStyles.HexNumber, null, out highhash) ||
                !Int64.TryParse(item.Substring(16, 16), System.Globalization.NumberStyles.HexNumber, null, out lowhash))
            {
                // Reached only when the item is not a 32-digit hex pair; it needs a hash object,
                // which the public constructor always creates.
                if (this.Hash == null)
                    throw new ApplicationException("Unable to hash the item");

                // The item's UTF-8 bytes are hashed; HMAC-MD5 yields 16 bytes, read as two Int64
                // values in the machine's byte order.
                var computedHash = this.Hash.ComputeHash(Encoding.UTF8.GetBytes(item));

                highhash = BitConverter.ToInt64(computedHash, 0);
                lowhash = BitConverter.ToInt64(computedHash, 8);
            }

            for (var i = 1; i < this.BitsPerEntry + 1; i++)
                yield return (Int32)Math.Abs((highhash + ((Int64)i * lowhash)) % this.ArraySize);
        }

        /// <summary>
        /// Sets every position of the item. TotalCount grows even when the item was already
        /// present, so it counts calls, not distinct items.
        /// </summary>
        public void insert_item(String item)
        {
            foreach (var v in GetHashIndices(item))
                this.BitArray.Set(v, true);

            this.TotalCount += 1;

        }

        /// <summary>
        /// Returns true only if every position is set and stops at the first clear bit; a true
        /// result may still be a false positive.
        /// </summary>
        public bool contains_item(String item)
        {
            foreach (var v in GetHashIndices(item))
            {
                // A BitArray loaded by ReadBloomFilter can be shorter than ArraySize; positions
                // beyond it count as unset instead of throwing.
                if (v >= this.BitArray.Length)
                    return false;

                if (!this.BitArray[v])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rounds k = ln 2 * m / n, with m from CalculateOptimalArraySize. For n = 1000 and rate
        /// 0.01, m = 9586 and 0.693 * 9.586 ≈ 6.64 rounds to 7.
        /// </summary>
        public static Int32 CalculateOptimalBitsPerEntry(Int32 numberOfEntries, Single targetFalsePositiveRate)
        {
            return (Int32)Math.Round(Math.Log(2.0) * CalculateOptimalArraySize(numberOfEntries, targetFalsePositiveRate) / numberOfEntries);
        }

        /// <summary>
        /// Logarithm base 1/2^ln2 of p equals -ln p / (ln 2)^2, so m = -n ln p / (ln 2)^2, rounded
        /// up. For n = 1000, p = 0.01: 1000 * 4.605 / 0.4805 ≈ 9585.1, giving 9586.
        /// </summary>
        public static Int32 CalculateOptimalArraySize(Int32 numberOfEntries, Single targetFalsePositiveRate)
        {
            return (Int32)Math.Ceiling(numberOfEntries * Math.Log(targetFalsePositiveRate, 1.0 / Math.Pow(2, Math.Log(2.0))));
        }

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(property));
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Copies the bits into a new BitArray so inserts into either filter leave the other
        /// unchanged, but shares the same HMACMD5 object so the clone computes the same positions
        /// for every item.
        /// </summary>
        public object Clone()
        {
            var clone = new BloomFilter();

            clone.ArraySize = this.ArraySize;
            clone.BitsPerEntry = this.BitsPerEntry;
            clone.BitArray = this.BitArray.Clone() as BitArray;
            clone.TotalCount = this.TotalCount;
            clone.Hash = this.Hash;

            return clone;
        }

        #endregion

    }

}
