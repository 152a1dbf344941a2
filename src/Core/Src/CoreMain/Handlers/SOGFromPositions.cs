/*
 * Estimates speed over ground in knots from successive position fixes, averaged over a window of n
 * samples by AverageCalculator. Each PositionData computes its own speed from the rhumb-line
 * distance and the time since the latest stored sample. The first sample after a reset counts as 0
 * knots. Calc(pos, dt) resets the window on a jump of more than 0.05 NM.
 */
using System;
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.Core.DeviceHandlers
{
    public class SOGFromPositions
    {
        AverageCalculator _Avg;

        public SOGFromPositions(int n)
        {
            _Avg = new AverageCalculator(n);
        }

        public Speed Calc(GlobePoint pos, DateTime dt)
        {
            if (_Avg.Fill > 0)
            {
                PositionData lastPos = (PositionData)_Avg.Latest;
                IGlobeCalc calc = GlobeCalc.Instance(Curve.Rhumb);
                double distNM = calc.Length(lastPos.Position, pos).InNM;
                // Example: a fix 0.1 NM from the last one empties the window and returns the
                // previous sample's speed. The new fix is not stored, so the next call starts
                // again at 0 knots.
                if (distNM > 0.05)
                {
                    _Avg.Reset();
                    return Speed.Knots(lastPos.Value);
                }
            }
            return Speed.Knots(_Avg.Calc(new PositionData(_Avg, pos, dt)));
        }

        public Speed Calc()
        {
            return Speed.Knots(_Avg.Calc());
        }

        public void Reset()
        {
            _Avg.Reset();
        }
    }

    class PositionData : AverageCalculator.IData
    {
        private Speed _Speed;
        private GlobePoint _Pos;
        private DateTime _DateTime;

        internal PositionData(AverageCalculator avg, GlobePoint pos, DateTime dt)
        {
            _Pos = pos;
            _DateTime = dt;
            if (avg.Fill == 0)
                _Speed = Speed.Knots(0.0);
            else
            {
                IGlobeCalc globeCalc = GlobeCalc.Instance(Curve.Rhumb);
                PositionData lastPos = (PositionData)avg.Latest;
                Distance dist = globeCalc.Length(lastPos.Position, _Pos);
                TimeSpan dur = dt - lastPos.DateTime;
                _Speed = dist / new Duration(dur);
            }
        }

        #region IData Members

        public double Value
        {
            get { return _Speed.InKnots; }
        }

        #endregion

        internal GlobePoint Position
        {
            get { return _Pos; }
        }

        internal DateTime DateTime
        {
            get { return _DateTime; }
        }
    }
}
