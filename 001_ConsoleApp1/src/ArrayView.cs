/*
 * Exposes a fixed window of an existing array without copying it: view index i maps to
 * array[offset + i], so reads and writes go straight to the shared array. The constructor does not
 * validate offset or count.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ConsoleApp1
{
	internal class ArrayView<T> : IEnumerable<T>, IEnumerable
	{
		public ArrayView(T[] array, int offset, int count)
		{
			this.array = array;
			this.offset = offset;
			this.count = count;
		}

		public int Length
		{
			get
			{
				return this.count;
			}
		}

		/// <summary>
		/// Bounds are checked against count only. With offset 2 and count 3, index 0 reads
		/// array[2], and index 3 throws.
		/// </summary>
		public T this[int index]
		{
			get
			{
				if (index < 0 || index >= this.count)
				{
					throw new IndexOutOfRangeException();
				}
				return this.array[this.offset + index];
			}
			set
			{
				if (index < 0 || index >= this.count)
				{
					throw new IndexOutOfRangeException();
				}
				this.array[this.offset + index] = value;
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = this.offset; i < this.offset + this.count; i++)
			{
				yield return this.array[i];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			IEnumerator<T> enumerator = this.GetEnumerator();
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}

		private readonly T[] array;

		private readonly int offset;

		private readonly int count;
	}
}
