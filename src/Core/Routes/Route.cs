/*
 * Holds routes as ordered lists of points and converts them to and from one-line text records.
 * Route and RoutePoint each write a semicolon-separated line through Persist, with names passed
 * through Clean. RouteFactory.Build parses those lines back, and a point line built with a route
 * as its parent is appended to that route. The factory's Create methods give each new item a fresh
 * Guid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Toolkit.PersistentCollections;

namespace Torrimex.Navsuite.Core
{
    #region Route
    /// <summary>
    /// A named list of route points; temporary routes are not saved.
    /// </summary>
    public class Route : IRoute
    {
        private Guid _ID;
        private string _Name;
        private bool _IsTemporary;
        /// <summary>
        /// Kept in insertion order, which Point(int) and Children follow.
        /// </summary>
        private List<IRoutePoint> _Points = new List<IRoutePoint>();

        public Route(Guid id, string name, bool temporary)
        {
            _ID = id;
            _Name = name;
            _IsTemporary = temporary;
        }

        public Guid ID
        {
            get { return _ID; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public int Count
        {
            get { return _Points.Count; }
        }

        public bool IsTemporary
        {
            get { return _IsTemporary; }
        }

        public IRoutePoint Point(int index)
        {
            return _Points[index];
        }

        public IRoutePoint Point(Guid id)
        {
            // Returns null when no point has this id, because Find yields the default for a
            // reference type.
            return _Points.Find(delegate(IRoutePoint rp) { return rp.ID == id; });
        }

        public void Add(IRoutePoint rp)
        {
            _Points.Add(rp);
        }

        public string Persist()
        {
            // The record is Route;id;flag;name with flag 1 for temporary. The name goes last so
            // that Build can keep any semicolons inside it.
            return string.Format("Route;{0:D};{1};{2}", _ID, _IsTemporary ? 1 : 0, RouteFactory.Clean(_Name));
        }

        public ICollection Children
        {
            // ToArray returns a new array, so points added later do not appear in a collection
            // already handed out.
            get { return _Points.ToArray(); }
        }
    }
    #endregion

    #region RoutePoint
    /// <summary>
    /// A point of a route, linked to a user waypoint or not (Guid.Empty).
    /// </summary>
    public class RoutePoint : IRoutePoint
    {
        private Guid _ID;
        private Guid _WayPointID;
        private GlobePoint _Position;
        private string _Name;

        public RoutePoint(Guid id, Guid wayPointID, GlobePoint pos, string name)
        {
            _ID = id;
            _WayPointID = wayPointID;
            _Position = pos;
            _Name = name;
        }

        public Guid ID
        {
            get { return _ID; }
        }

        public Guid WayPointID
        {
            get { return _WayPointID; }
            set { _WayPointID = value; }
        }

        public GlobePoint Position
        {
            get { return _Position; }
            set { _Position = value; }
        }

        public string Name
        {
            get { return _Name; }
        }

        public string Persist()
        {
            // Round-trip R formatting in the invariant culture lets Build's double.Parse read back
            // exactly the same latitude and longitude.
            return string.Format(CultureInfo.InvariantCulture, "Point;{0:D};{1:D};{2:R};{3:R};{4}",
                _ID, _WayPointID, _Position.LatDeg, _Position.LonDeg, RouteFactory.Clean(_Name));
        }

        public ICollection Children
        {
            // A route point has no child items.
            get { return null; }
        }
    }
    #endregion

    #region RouteFactory
    /// <summary>
    /// Makes routes and route points, and rebuilds them from their Routes.txt lines.
    /// </summary>
    public class RouteFactory : IRouteFactory, IPersistentItemBuilder
    {
        public IRoute CreateRoute(string name, bool temporary)
        {
            return new Route(Guid.NewGuid(), name, temporary);
        }

        public IRoutePoint CreateRoutePoint(GlobePoint pos, string name, Guid wayPointID)
        {
            return new RoutePoint(Guid.NewGuid(), wayPointID, pos, name);
        }

        public IPersistentItem Build(string line, IPersistentItem parent)
        {
            string[] f = line.Split(';');
            // This first split only checks the record kind and the field count; a route named A;B
            // gives five fields here.
            if (f[0] == "Route" && f.Length >= 4)
            {
                // Splitting again into at most four fields keeps the whole remainder, semicolons
                // included, as the name: Route;id;0;A;B yields the name A;B.
                f = line.Split(new char[] { ';' }, 4);
                return new Route(new Guid(f[1]), f[3], f[2] == "1");
            }
            if (f[0] == "Point" && f.Length >= 6)
            {
                // Limiting this split to six fields keeps any semicolons of the point's name in
                // f[5].
                f = line.Split(new char[] { ';' }, 6);
                GlobePoint pos = new GlobePoint(Angle.Deg(double.Parse(f[3], CultureInfo.InvariantCulture)),
                    Angle.Deg(double.Parse(f[4], CultureInfo.InvariantCulture)));
                RoutePoint rp = new RoutePoint(new Guid(f[1]), new Guid(f[2]), pos, f[5]);
                // The point is appended to its parent only when the parent is a route; otherwise
                // it is returned unattached.
                IRoute route = parent as IRoute;
                if (route != null)
                {
                    route.Add(rp);
                }
                return rp;
            }
            // A line of any other kind, or one with too few fields, yields null.
            return null;
        }

        /// <summary>A name kept on one line.</summary>
        internal static string Clean(string name)
        {
            // Carriage returns and line feeds become spaces so each persisted item stays on one
            // line, and a null name becomes empty.
            return (name ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ');
        }
    }
    #endregion
}
