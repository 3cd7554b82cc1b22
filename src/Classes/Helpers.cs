using System.Windows.Threading;

namespace SMLogger.Classes
{
    class Helpers
    {

        /// <summary>
        /// Функция склонения слов после числительных 
        /// </summary>
        /// <param name="number">Число</param>
        /// <param name="nominativ">единственное число, именительный падеж - рубль</param>
        /// <param name="genetiv">единственное число, родительный падеж - рубля</param>
        /// <param name="plural">множественное число, родительный падеж - рублей</param>
        /// <returns></returns>
        public static string Sklonenie(int number, string nominativ, string genetiv, string plural)
        {
            string[] cases = { nominativ, genetiv, plural };

            // Index by last digit: 0 gives plural, 1 nominative, 2 to 4 genitive, and 5 to 9 map
            // to slot 5, which is plural.
            int[] casestensy = { 2, 0, 1, 1, 1, 2 };

            // Numbers 5 to 19 modulo 100 always take the plural, so 11 and 112 both give "рублей",
            // while 21 gives "рубль" and 23 gives "рубля".
            return cases[(number % 100 > 4 && number % 100 < 20) ? 2 : casestensy[(number % 10 < 5) ? number % 10 : 5]];

        }

        /// <summary>
        /// Pushes a nested frame that exits once the dispatcher reaches Background priority, so
        /// pending higher-priority work such as rendering runs first.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                                    new DispatcherOperationCallback(ExitFrames), frame);
            Dispatcher.PushFrame(frame);
        }

        static object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }
    }
}
