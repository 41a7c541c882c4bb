// Stand-in for the library that queries the Thunderbolt driver. It reports the host controllers
// of the controllers file that DesktopDeviceAdaptersFactory reads, one line each, each followed by
// the lines of its endpoints:
//   controller name=Host 1; safemode=true
//   endpoint route=1-3; state=WaitingForUserApproval; security=1; vendor=Acme; model=Dock
//   controller name=Host 2; topology=none
// An endpoint key that is left out is not valid. State and security take a name or a number.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ThunderboltDesktopDeviceAdapter;

namespace ThunderboltUwdProxy
{
    /// <summary>
    /// State of an endpoint; other states are given by number.
    /// </summary>
    public enum EndPointState
    {
        WaitingForUserApproval = 1,
    }

    /// <summary>
    /// Security level of an endpoint; other levels are given by number.
    /// </summary>
    public enum SecurityLevel
    {
        SecureConnect = 2,
    }

    /// <summary>
    /// A value the driver may or may not report.
    /// </summary>
    public struct DriverValue<T>
    {
        public bool Valid;
        public T Value;

        public DriverValue(T value)
        {
            Valid = true;
            Value = value;
        }
    }

    /// <summary>
    /// A host controller's description.
    /// </summary>
    public class HostControllerInfo
    {
        public string hostControllerName;
        public DriverValue<bool> inSafeMode;
    }

    /// <summary>
    /// A device connected to a host controller.
    /// </summary>
    public class EndPoint
    {
        public DriverValue<byte[]> routeString;
        public DriverValue<EndPointState> state;
        public DriverValue<SecurityLevel> securityLevel;
        public DriverValue<string> vendorName;
        public DriverValue<string> modelName;
    }

    /// <summary>
    /// The devices connected to a host controller.
    /// </summary>
    public class Topology
    {
        public List<EndPoint> endPoints = new List<EndPoint>();
    }

    /// <summary>
    /// One host controller of the driver.
    /// </summary>
    public class ThunderboltDriverProxy
    {
        public static readonly Guid ThunderboltDriverInterfaceGuid = new Guid("5a2b7e4c-1d3f-4b6a-9c8e-0f1a2b3c4d5e");

        private readonly HostControllerInfo m_hostControllerInfo;
        private readonly Topology m_topology;

        internal ThunderboltDriverProxy(HostControllerInfo hostControllerInfo, Topology topology)
        {
            m_hostControllerInfo = hostControllerInfo;
            m_topology = topology;
        }

        public HostControllerInfo GetHostControllerInfo()
        {
            return m_hostControllerInfo;
        }

        /// <summary>
        /// The controller's endpoints, or null when the driver has no topology for it.
        /// </summary>
        public Topology GetTopology()
        {
            return m_topology;
        }
    }

    /// <summary>
    /// Makes a proxy for each host controller the driver reports.
    /// </summary>
    public static class ThunderboltDriverProxiesFactory
    {
        public static List<ThunderboltDriverProxy> CreateProxies(DesktopDeviceAdaptersFactory adaptersFactory)
        {
            var proxies = new List<ThunderboltDriverProxy>();
            foreach (string line in adaptersFactory.ReadControllers())
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                if (words[0] == "" || words[0].StartsWith("#"))
                {
                    continue;
                }
                Dictionary<string, string> values = (words.Length > 1 ? words[1] : "")
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(pair => pair.Split(new[] { '=' }, 2))
                    .ToDictionary(pair => pair[0].Trim(), pair => pair.Length > 1 ? pair[1].Trim() : "");
                if (words[0] == "controller")
                {
                    var info = new HostControllerInfo();
                    info.hostControllerName = Get(values, "name", v => v).Value;
                    info.inSafeMode = Get(values, "safemode", bool.Parse);
                    proxies.Add(new ThunderboltDriverProxy(info, Get(values, "topology", v => v).Value == "none" ? null : new Topology()));
                }
                else if (words[0] == "endpoint" && proxies.Count > 0 && proxies.Last().GetTopology() != null)
                {
                    var endPoint = new EndPoint();
                    endPoint.routeString = Get(values, "route", v => v.Split('-').Select(byte.Parse).ToArray());
                    endPoint.state = Get(values, "state", v => (EndPointState)Enum.Parse(typeof(EndPointState), v));
                    endPoint.securityLevel = Get(values, "security", v => (SecurityLevel)Enum.Parse(typeof(SecurityLevel), v));
                    endPoint.vendorName = Get(values, "vendor", v => v);
                    endPoint.modelName = Get(values, "model", v => v);
                    proxies.Last().GetTopology().endPoints.Add(endPoint);
                }
                else
                {
                    throw new InvalidDataException("Not a controller, nor an endpoint of a controller with topology: " + line);
                }
            }
            return proxies;
        }

        private static DriverValue<T> Get<T>(Dictionary<string, string> values, string key, Func<string, T> parse)
        {
            string text;
            return values.TryGetValue(key, out text) ? new DriverValue<T>(parse(text)) : new DriverValue<T>();
        }
    }
}
