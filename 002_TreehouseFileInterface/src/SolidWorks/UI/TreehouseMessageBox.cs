using System.Windows;

using TreehouseObjectLib;

namespace Solidworks.UI
{
}
