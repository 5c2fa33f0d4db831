/*
 * WPF binding converter that maps a FileUpdateState to a SolidColorBrush for text. It uses the
 * same state groups as the image converter, but the two cancel-pending states are not listed here.
 * Those states keep the black default.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ConvertToEVRELIA270
{
    public class StateToTextSolidColorBrush : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Black is returned for any state the switch does not cover, including
            // InspectCancelPending and UpdatingCancelPending.
            Color myColor = Colors.Black;

            // Unboxing throws if the bound value is null.
            switch ((FileUpdateState)value)
            {
                case FileUpdateState.Unassigned:
                case FileUpdateState.NotInspectedYet:
                    myColor = Colors.DarkGray;
                    break;
                case FileUpdateState.InspectingNow:
                case FileUpdateState.UpdatingNow:
                    myColor = Colors.Blue;
                    break;
                case FileUpdateState.InspectFailed:
                case FileUpdateState.FinishedUpdateFailed:
                    myColor = Colors.Red;
                    break;
                case FileUpdateState.InspectedOKUpdatesNeeded:
                    myColor = Colors.DarkGoldenrod;
                    break;
                case FileUpdateState.BinaryFileTypeNotSupported:
                    myColor = Colors.Orange;
                    break;
                case FileUpdateState.InspectedOKNoUpdateNeeded:
                case FileUpdateState.FinishedUpdateNoUpdateNeeded:
                    myColor = Colors.DarkGreen;
                    break;
                // FinishedUpdatedOK gets the same dark green as the no-update-needed states,
                // though its icon differs.
                case FileUpdateState.FinishedUpdatedOK:
                    myColor = Colors.DarkGreen;
                    break;
            }

            // Each call builds a new brush from the chosen colour.
            return new SolidColorBrush(myColor);

        }

        /// <summary>
        /// One-way only: ConvertBack always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        { throw new Exception("This should never be needed"); }

    } // end StateToTextSolidColorBrush converter

} // namespace
