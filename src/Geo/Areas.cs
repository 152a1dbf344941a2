using System;
using System.Globalization;

namespace Torrimex.Navsuite.Geo
{
    /// <summary>A shape placed on the globe at a position and bearing.</summary>
    public interface IGeometry
    {
        bool Contains(GlobePoint pos);
        Angle Bearing { get; set; }
        GlobePoint Position { get; set; }
    }

    #region GlobeArea
    /// <summary>
    /// An area fixed to its Position and turned to its Bearing: moving or turning
    /// the area moves what it contains. Descriptor is text GeometryDescriptor rebuilds it from.
    /// </summary>
    public abstract class GlobeArea : IGeometry
    {
        protected GlobePoint _Position;
        protected Angle _Bearing;

        public GlobePoint Position
        {
            get { return _Position; }
            set { _Position = value; }
        }

        public Angle Bearing
        {
            get { return _Bearing; }
            set { _Bearing = value; }
        }

        public abstract bool Contains(GlobePoint pos);

        public abstract string Descriptor { get; }

        /// <summary>Range (metres) of pos from Position, and its bearing off Bearing in (-180,180].</summary>
        protected void Locate(GlobePoint pos, out double range, out Angle off)
        {
            IGlobeCalc calc = GlobeCalc.Instance(Curve.Straight);
            range = calc.Length(_Position, pos).InMeters;
            off = calc.Course(_Position, pos) - _Bearing;
            off.To180();
        }

        /// <summary>Name;lat;lon;bearing (degrees) then the values, invariant culture.</summary>
        protected string Describe(string name, params double[] values)
        {
            string text = string.Format(CultureInfo.InvariantCulture, "{0};{1:0.##########};{2:0.##########};{3:0.##########}",
                name, _Position.LatDeg, _Position.LonDeg, _Bearing.InDeg);
            foreach (double v in values)
                text += string.Format(CultureInfo.InvariantCulture, ";{0:0.##########}", v);
            return text;
        }
    }
    #endregion GlobeArea

    #region DonutSlice
    /// <summary>
    /// Ring between two radii about a centre; unless whole, only the part within
    /// HalfWidth either side of Bearing.
    /// </summary>
    public class DonutSlice : GlobeArea
    {
        private Distance _Inner;
        private Distance _Outer;
        private bool _WholeRing;
        private Angle _HalfWidth;

        public DonutSlice(GlobePoint centre, Distance inner, Distance outer, bool wholeRing)
        {
            _Position = centre;
            _Inner = inner;
            _Outer = outer;
            _WholeRing = wholeRing;
        }

        public Angle HalfWidth
        {
            get { return _HalfWidth; }
            set { _HalfWidth = value; }
        }

        public override bool Contains(GlobePoint pos)
        {
            double range;
            Angle off;
            Locate(pos, out range, out off);
            if (range < _Inner.InMeters || range > _Outer.InMeters)
                return false;
            return _WholeRing || Math.Abs(off.Rad) <= Math.Abs(_HalfWidth.Rad);
        }

        public override string Descriptor
        {
            get { return Describe("DonutSlice", _Inner.InMeters, _Outer.InMeters, _HalfWidth.InDeg, _WholeRing ? 1 : 0); }
        }
    }
    #endregion DonutSlice

    #region KiteDart
    /// <summary>
    /// Kite ahead of a position along a course: tail at the position, tip Length ahead,
    /// side corners a quarter Length either side, a quarter of the way along.
    /// </summary>
    public class KiteDart : GlobeArea
    {
        private Distance _Length;

        public KiteDart(GlobePoint pos, Angle course, Distance length)
        {
            _Position = pos;
            _Bearing = course;
            _Length = length;
        }

        public override bool Contains(GlobePoint pos)
        {
            double range;
            Angle off;
            Locate(pos, out range, out off);
            double along = range * Math.Cos(off.Rad);
            double across = Math.Abs(range * Math.Sin(off.Rad));
            double len = _Length.InMeters;
            if (along < 0 || along > len)
                return false;
            // Tail to side corner rises 1:1; side corner to tip falls 1:3.
            return along <= len / 4 ? across <= along : across <= (len - along) / 3;
        }

        public override string Descriptor
        {
            get { return Describe("KiteDart", _Length.InMeters); }
        }
    }
    #endregion KiteDart

    #region GeometryDescriptor
    /// <summary>Rebuilds an area from its Descriptor text.</summary>
    public class GeometryDescriptor
    {
        private string _Text;

        public GeometryDescriptor(string text)
        {
            _Text = text;
        }

        public GlobeArea Create()
        {
            string[] f = (_Text ?? string.Empty).Split(';');
            double[] v = new double[f.Length - 1];
            for (int i = 1; i < f.Length; ++i)
                v[i - 1] = double.Parse(f[i], NumberStyles.Float, CultureInfo.InvariantCulture);

            GlobeArea area;
            if (f[0] == "DonutSlice" && v.Length == 7)
            {
                DonutSlice slice = new DonutSlice(GlobePoint.Zero, Distance.Meters(v[3]), Distance.Meters(v[4]), v[6] != 0);
                slice.HalfWidth = Angle.Deg(v[5]);
                area = slice;
            }
            else if (f[0] == "KiteDart" && v.Length == 4)
                area = new KiteDart(GlobePoint.Zero, Angle.Zero, Distance.Meters(v[3]));
            else
                throw new FormatException("Unknown area descriptor: " + _Text);

            area.Position = new GlobePoint(Angle.Deg(v[0]), Angle.Deg(v[1]));
            area.Bearing = Angle.Deg(v[2]);
            return area;
        }
    }
    #endregion GeometryDescriptor
}
