/*
 * Keeps a ring buffer of the last n samples and averages them; Fill counts the written slots, so
 * the mean ignores empty ones.
 */
using System;

namespace Torrimex.Navsuite.Core.DeviceHandlers
{
	public class AverageCalculator
	{
		private int _Count;
		private int _Index;
		private int _Fill;
		private IData[] _Items;

		public AverageCalculator(int n)
		{
			_Count = n;
			Reset();
		}

		public void Reset()
		{
			_Items = new IData[_Count];
			// Starting at n-1 makes the first sample wrap into slot 0.
			_Index = _Count - 1;
			_Fill = 0;
		}

		public double Calc(IData data)
		{
			if (_Fill < _Count)
				++_Fill;

			// With n=3, the fourth sample wraps back and overwrites slot 0.
			if (++_Index == _Count)
				_Index = 0;

			_Items[_Index] = data;

			return Calc();
		}

		public double Calc()
		{
			int n = Math.Min(_Count, _Fill);
			
			double result = 0.0;
			for (int i = 0; i < n; ++i)
				result += _Items[i].Value;

			return result/n;
		}

		public IData Latest
		{
			get { return _Items[_Index]; }
		}

		public int Fill
		{
			get { return _Fill; }
		}

		public int Count
		{
			get { return _Count; }
		}

		public interface IData
		{
			double Value { get; }
		}

	}
}
