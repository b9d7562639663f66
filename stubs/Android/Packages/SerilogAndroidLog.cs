// Stand-in for the Android log sink of the Serilog.Sinks.Xamarin package (not served here): WriteTo.AndroidLog formats
// each event with the output template and writes it to the host's log (AndroidHost.LogOutput).
using System;
using Android.Runtime;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace Serilog
{
	public static class LoggerConfigurationAndroidExtensions
	{
		private const string DefaultOutputTemplate = "[{Level}] {Message:l}{NewLine:l}{Exception:l}";

		public static LoggerConfiguration AndroidLog(this LoggerSinkConfiguration sinkConfiguration, LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum,
			string outputTemplate = DefaultOutputTemplate, IFormatProvider formatProvider = null)
			=> sinkConfiguration.Sink(new AndroidLogSink(new MessageTemplateTextFormatter(outputTemplate, formatProvider)), restrictedToMinimumLevel);

		private sealed class AndroidLogSink : ILogEventSink
		{
			private readonly MessageTemplateTextFormatter _formatter;

			public AndroidLogSink(MessageTemplateTextFormatter formatter) { _formatter = formatter; }

			public void Emit(LogEvent logEvent)
			{
				// Unlike the package's sink, no Android priority or SourceContext tag is set.
				var output = AndroidHost.LogOutput;
				lock (output)
				{
					_formatter.Format(logEvent, output);
					output.Flush();
				}
			}
		}
	}
}
