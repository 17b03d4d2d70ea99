using System.Diagnostics;

namespace OrderProcess.Helpers
{
    public static class DazzleDialog
    {
        /// <summary>
        /// Closes the window DAZzle leaves open once it has written its output file.
        /// </summary>
        public static void Close()
        {
            foreach (var dazzle in Process.GetProcessesByName("DAZzleONE"))
            {
                dazzle.CloseMainWindow();
            }
        }
    }
}
