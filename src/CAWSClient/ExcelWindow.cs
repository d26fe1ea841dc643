/*
 * Presents a raw window handle as an IWin32Window so a dialog can be shown owned by that window.
 */
using System;
using System.Windows.Forms;


namespace CAWSClient {
    internal class ExcelWindow : IWin32Window {
        private IntPtr _excel_hwnd;

        public ExcelWindow( IntPtr a_excel_hwnd ) {
            this._excel_hwnd = a_excel_hwnd;
        }
        public IntPtr Handle {
            get { return this._excel_hwnd; }
        }
    }
}
