/*
 * Adapts a Common.Logging ILog to the Microsoft.Extensions.Logging ILogger<T> interface, so code
 * written against ILogger<T> logs through Common.Logging. Each instance fetches the logger named
 * by Constants.Logger.LoyaltyLoggerName. Log and IsEnabled translate each LogLevel to the matching
 * ILog method or flag, with Critical mapped to Fatal.
 */
using System;
using Common.Logging;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace Talneren.Loyalty.BpmOnline
{
	public class Logger<T> : ILogger<T>
	{
		private readonly ILog _logger;

		public Logger()
		{
			_logger = LogManager.GetLogger(Constants.Logger.LoyaltyLoggerName);
		}

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
			Func<TState, Exception, string> formatter)
		{
			// The state object itself is handed to ILog. LogLevel.None, or any value outside the
			// enum, matches no case, so nothing is written.
			switch (logLevel)
			{
				case LogLevel.Trace:
					_logger.Trace(state, exception);
					break;
				case LogLevel.Debug:
					_logger.Debug(state, exception);
					break;
				case LogLevel.Information:
					_logger.Info(state, exception);
					break;
				case LogLevel.Warning:
					_logger.Warn(state, exception);
					break;
				case LogLevel.Error:
					_logger.Error(state, exception);
					break;
				case LogLevel.Critical:
					_logger.Fatal(state, exception);
					break;
			}
		}

		public bool IsEnabled(LogLevel logLevel)
		{
			switch (logLevel)
			{
				case LogLevel.Trace:
					return _logger.IsTraceEnabled;
				case LogLevel.Debug:
					return _logger.IsDebugEnabled;
				case LogLevel.Information:
					return _logger.IsInfoEnabled;
				case LogLevel.Warning:
					return _logger.IsWarnEnabled;
				case LogLevel.Error:
					return _logger.IsErrorEnabled;
				case LogLevel.Critical:
					return _logger.IsFatalEnabled;
				case LogLevel.None:
					return false;
				default:
					return false;
			}
		}

		public IDisposable BeginScope<TState>(TState state)
		{
			throw new NotImplementedException();
		}
	}
}
