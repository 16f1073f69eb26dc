// Small working replacement for Prism: the region manager, and the attached properties that
// declare regions (RegionName on a ContentControl) and give a window its region manager
// (RegionManager). A declared region joins the region manager found on the nearest element above
// it; as the tree may be incomplete when RegionName is set, this happens on the next region
// lookup or navigation.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Prism.Regions
{
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, RegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager),
                new PropertyMetadata(null));

        private static readonly List<ContentControl> _pendingHosts = new List<ContentControl>();

        private readonly RegionCollection _regions = new RegionCollection();

        public RegionCollection Regions
        {
            get { return _regions; }
        }

        public static string GetRegionName(DependencyObject obj)
        {
            return (string)obj.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject obj, string value)
        {
            obj.SetValue(RegionNameProperty, value);
        }

        public static void SetRegionManager(DependencyObject obj, IRegionManager value)
        {
            obj.SetValue(RegionManagerProperty, value);
        }

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters = null)
        {
            ((Region)_regions[regionName]).RequestNavigate(source, navigationParameters);
        }

        private static void RegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            _pendingHosts.Add((ContentControl)d);
        }

        /// <summary>
        /// Registers each declared region whose element now has a region manager above it.
        /// </summary>
        internal static void CreatePendingRegions()
        {
            foreach (ContentControl host in _pendingHosts.ToArray())
            {
                RegionManager regionManager = FindRegionManager(host);
                if (regionManager != null)
                {
                    regionManager._regions.Add(GetRegionName(host), new Region(host));
                    _pendingHosts.Remove(host);
                }
            }
        }

        private static RegionManager FindRegionManager(DependencyObject element)
        {
            while (element != null)
            {
                RegionManager regionManager = element.GetValue(RegionManagerProperty) as RegionManager;
                if (regionManager != null)
                {
                    return regionManager;
                }
                element = LogicalTreeHelper.GetParent(element) ?? (element is Visual ? VisualTreeHelper.GetParent(element) : null);
            }
            return null;
        }
    }
}
