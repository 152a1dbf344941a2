/*
 * Wraps a chart-settings save and a change notification in one serializable command. Execute first
 * runs the wrapped SaveChartSettingsCmd, which writes the bytes to disk. It then publishes a
 * ChartSettingChangedEventArgs with the same ID, the property name and the new value, and returns
 * whatever Publish returns.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorPublishableEvents;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable()]
    public class SaveAndPublishChartSettingsCmd: ICommand
    {
        private readonly SaveChartSettingsCmd _SaveCmd;
        private readonly object _Value;
        private readonly String _PropertyName;

        public SaveAndPublishChartSettingsCmd(String id,
                                              byte[] settings,
                                              String propertyName,
                                              object val)
        {
            _SaveCmd = new SaveChartSettingsCmd(id, settings);
            _PropertyName = propertyName;
            _Value = val;
        }

        public object Execute()
        {
            // If the write throws, the exception leaves Execute and no event is published.
            _SaveCmd.Execute();
            return EventMediatorFacade.Publish(new ChartSettingChangedEventArgs(_SaveCmd.ID, _PropertyName, _Value));
        }
    }
}
