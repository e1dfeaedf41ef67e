/*
 * Opens the logger form as a modal dialog when the plugin runs, and reports any failure to the
 * event center.
 */
using System;

/// <summary>
/// 此插件用于显示记录仪数据的采集
/// </summary>
namespace LANNOTRA
{
    public class Logger : IPlugin
    {
        public void Execute(CIO io, bool ifOffline)
        {

            try
            {
                frm_Logger f = new frm_Logger();
                f.ShowDialog();
                f.Dispose();
            }
            catch (Exception ex)
            {
                // The event name is the module ID followed directly by "Load Form Failed".
                EventCenter.Raise(io.module.ID + "Load Form Failed", ex.Message);
            }
        }
    }
}
