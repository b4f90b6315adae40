// Stand-in for Plugin.DeviceOrientation (CrossDeviceOrientation): the phone starts held upright (Portrait); the host
// turns it by setting DeviceOrientationImplementation.CurrentOrientation, which raises OrientationChanged.
using System;
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait,
        LandscapeFlipped,
        PortraitFlipped
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public DeviceOrientations Orientation { get; set; }
    }

    public interface IDeviceOrientation
    {
        DeviceOrientations CurrentOrientation { get; }

        event EventHandler<OrientationChangedEventArgs> OrientationChanged;
    }
}

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static IDeviceOrientation Current { get; } = new DeviceOrientationImplementation();
    }

    public class DeviceOrientationImplementation : IDeviceOrientation
    {
        /// <summary>
        /// The orientation starts fixed as Portrait here and changes only when the host sets it,
        /// unlike the real plugin, which reports the device's actual orientation.
        /// </summary>
        private DeviceOrientations _orientation = DeviceOrientations.Portrait;

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        public DeviceOrientations CurrentOrientation
        {
            get => _orientation;
            set
            {
                if (_orientation != value)
                {
                    _orientation = value;
                    OrientationChanged?.Invoke(this, new OrientationChangedEventArgs { Orientation = value });
                }
            }
        }
    }
}
