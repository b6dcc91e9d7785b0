/*
 * Wraps a text message with a severity kind; each subclass constructor sets the kind and content,
 * and ToString returns only the content, so the kind is dropped in string output.
 */
using System;

namespace DordaNix.Library.Types
{
	public abstract class AbstractMessageType
	{
		public enum MessageTypeEnum
		{
			Information,
			Warning,
			Error,
			Exception
		};

		public MessageTypeEnum MessageType { get; set; }

		public string Content { get; set; }

		public override string ToString()
		{
			return Content;
		}
	}

	public class InfoMessageType : AbstractMessageType
	{
		public InfoMessageType(string content)
		{
			MessageType = MessageTypeEnum.Information;
			Content = content;
		}
	}

	public class WarningMessageType : AbstractMessageType
	{
		public WarningMessageType(string content)
		{
			MessageType = MessageTypeEnum.Warning;
			Content = content;
		}
	}

	public class ErrorMessageType : AbstractMessageType
	{
		public ErrorMessageType(string content)
		{
			MessageType = MessageTypeEnum.Error;
			Content = content;
		}
	}

	public class ExceptionMessageType : AbstractMessageType
	{
		public ExceptionMessageType(Exception exception)
		{
			// Joins the message and stack trace with a line break; StackTrace is null for an
			// exception never thrown, which leaves just the message and a newline.
			string content = exception.Message + Environment.NewLine + exception.StackTrace;
			MessageType = MessageTypeEnum.Exception;
			Content = content;
		}
	}
}
