using System.Windows;

namespace SMLogger {
    public partial class App : Application {
    }
}
