/*
 * WPF binding converter that maps a FileUpdateState to the relative image path
 * "Images/<name>.png". Related states share one icon, for example the two in-progress states or
 * the two failure states. Any state the switch does not list falls through with the empty base
 * name. It is one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace ConvertToEVRELIA270
{
    public class StateToImageURI : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            string sImageBaseName = "";

            // The cast unboxes the bound value and throws if that value is null.
            switch ((FileUpdateState)value)
            {
                case FileUpdateState.Unassigned:
                case FileUpdateState.NotInspectedYet:
                    sImageBaseName = "question32";
                    break;
                case FileUpdateState.InspectingNow:
                case FileUpdateState.UpdatingNow:
                    sImageBaseName = "busy32";
                    break;
                // A pending cancel keeps the busy look but adds a warning, so it stays apart from
                // plain busy work.
                case FileUpdateState.InspectCancelPending:
                case FileUpdateState.UpdatingCancelPending:
                    sImageBaseName = "busyWarning32";
                    break;
                case FileUpdateState.InspectFailed:
                case FileUpdateState.FinishedUpdateFailed:
                    sImageBaseName = "Error32";
                    break;
                case FileUpdateState.InspectedOKUpdatesNeeded:
                    sImageBaseName = "Warning32";
                    break;
                case FileUpdateState.BinaryFileTypeNotSupported:
                    sImageBaseName = "Exclaim32";
                    break;
                case FileUpdateState.InspectedOKNoUpdateNeeded:
                case FileUpdateState.FinishedUpdateNoUpdateNeeded:
                    // "No update needed" uses a gray tick so it stands apart from
                    // FinishedUpdatedOK, which gets the plain OK icon.
                    sImageBaseName = "OKGray32";
                    break;
                case FileUpdateState.FinishedUpdatedOK:
                    sImageBaseName = "OK32";
                    break;
            }

            // Example: InspectingNow sets "busy32", so the result is "Images/busy32.png".
            return "Images/" + sImageBaseName + ".png";
        }
        /// <summary>
        /// ConvertBack always throws, so bindings using this converter must not write back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        { throw new Exception("This should never be needed"); }

    } // end StateToImageURI converter

} // name space
