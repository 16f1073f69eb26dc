// Plain stand-in for Fluent.Ribbon's Backstage: a WPF HeaderedContentControl that is open or closed.
using System.Windows.Controls;

namespace Fluent
{
    public class Backstage : HeaderedContentControl
    {
        public bool IsOpen { get; set; }
    }
}
