/*
 * Declares delegate types for callbacks that set progress, status, log text and speed-control
 * visibility, plus one that shows a message and returns a DialogResult, which needs the Windows
 * Forms import.
 */
using System.Windows.Forms;

namespace EVMETOR.UpgradeTool
{
    internal delegate void SetPorcessBarPercentValueCallback(string percent);
    internal delegate void SetStatusValueCallback(string status);
    internal delegate void SetLoggerValueCallback(string text, bool isAppend);

    internal delegate void SetProcessBarValueCallback(int step);

    internal delegate DialogResult MessageBoxShow(string msg);

    //设置是否显示speed控件
    internal delegate void SetSpeedStatusCallback(bool visible);
}
