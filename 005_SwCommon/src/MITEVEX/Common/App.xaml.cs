using System.Windows;
using epdmconnector;
using MITEVEX.Common.Helpers;
using MITEVEX.Common.Printing;
using MITEVEX.Common;
using System.ServiceModel;
using MITEVEX.Common.Diagnostics;
using MITEVEX.Common.Properties;
using MITEVEX.Common.Localization;


namespace MITEVEX.Common
{
    /// <summary>
    /// Empty application class; the XAML markup names a different class, so nothing here is wired
    /// to it.
    /// </summary>
    public class App : System.Windows.Application 
    {
    }


}
