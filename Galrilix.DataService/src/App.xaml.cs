/*
 * Empty WPF application class for this namespace, with no startup behaviour of its own.
 */
using System.Windows;



namespace Galrilix.DataService
{
    public class App : Application
    {
    }
}
