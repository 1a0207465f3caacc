/*
 * App is an empty WPF Application subclass with no members of its own.
 */
using System.Windows;
using epdmconnector;
using SW.Common.Helpers;
using SW.Common;
using System.ServiceModel;


namespace SW.Common
{
    public class App : System.Windows.Application 
    {
    }


}
