using System.Windows;
using System.Windows.Input;

namespace Magnetic_Encoder_Programmer
{
    public static class PreventTouchToMousePromotion
    {
        /// <summary>
        /// Register the specified framework element to handle and block synthesized mouse events properly.
        /// </summary>
        /// <remarks>
        /// Microsoft has a strange behavior on WPF: All native WPF controls get synthesized mouse events from the touch device driver.
        /// Native WPF controls are built primarily for the Stylus Pen and Mouse. However, by default Microsoft also blends, converts and handles touch input through a similar routine as Stylus Pen input, and consequently has to be compensated for within WPF controls. However since most touch device drivers also synthesize mouse events, the mouse events end up being double posted.
        /// </remarks>
        public static void Register(FrameworkElement root)
        {
            // Preview events tunnel from the root down, so these handlers run before any child
            // control sees the event.
            root.PreviewMouseDown += Evaluate;
            root.PreviewMouseMove += Evaluate;
            root.PreviewMouseUp += Evaluate;
            root.PreviewMouseWheel += Evaluate;
        }

        private static void Evaluate(object sender, MouseEventArgs e)
        {
            // StylusDevice is set only when touch or stylus produced the event. Real mouse input
            // passes through untouched.
            if (e.StylusDevice != null)
            {
                e.Handled = true;
            }
        }
    }
}
