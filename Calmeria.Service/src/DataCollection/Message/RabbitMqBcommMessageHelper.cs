/*
 * Builds command and terminal messages for a B-COMM server. SetBCommClient must be called first,
 * because every builder starts from GetBasicMessage, which throws while the client name is null or
 * empty. GetBasicMessage fills in a sender name, the receiver "bcommserver", the type "command", a
 * fresh transaction id and empty dynamic data. Stream builders then set data.command. Terminal
 * builders instead readdress the receiver to "bcommio", with the stream and a device whose ids are
 * parsed from the data.
 */
using SupportLibrary.Exceptions;
using Calmeria.Cargo.DataCollection;
using System;
using System.Dynamic;

namespace Calmeria.Service.DataCollection.Message
{
	//Example message for operator/dashboards
	/*
	{
		"header": {
			"sender": {
				"name": "bcommserver"
			},
			"receiver": {
				"name": "any"
			},
			"messageType": "command",
			"transactionId": "2afab1fe-565a-4b25-8265-fc2c8c40ef51",
			"timestamp": "2019-04-09T13:47:35.7933883Z[UTC]"
		},
		"data": {
			"command": "stopStream",
			"streamName": "C2"
		}
	}
	*/

	//Example message to client
	/*
	{
	  "header": {
	    "sender": {
	      "name": "bcommserver",
	      "serverUUID": null
	    },
	    "receiver": {
	      "name": "any",
	      "serverUUID": null
	    },
	    "messageType": "command",
	    "transactionId": "2afab1fe-565a-4b25-8265-fc2c8c40ef51",
	    "timestamp": "2019-04-09T13:47:35.7933883Z[UTC]"
	  },
	  "data": {
	    "command": "stopStream",
	    "streamName": "C2"
	  }
	}
	*/
	public class RabbitMqBcommMessageHelper
	{
		private const string SenderName = "Datacollection V2";
		private const string Messagetype_Command = "command";
		private const string Messagetype_TerminalMessage = "terminalMessage";

		/// <summary>
		/// Shared by all builders in the process. It stays empty until SetBCommClient sets it, and
		/// a later call changes it for every message built afterwards.
		/// </summary>
		private static string BCommClient = string.Empty;
		public static void SetBCommClient(string bCommClientName)
		{
			BCommClient = bCommClientName;
		}

		private static Message GetBasicMessage()
		{
			ThrowExceptionIfBCommClientNotConfigured();
			
			var msg = new Message();

			msg.header.sender.name = SenderName;
			msg.header.receiver.name = "bcommserver";
			msg.header.messageType = Messagetype_Command;

			msg.header.transactionId = Guid.NewGuid();

			msg.header.receiver.client = BCommClient;

			// An ExpandoObject lets the builders add members such as command or record to the
			// dynamic data field at run time.
			msg.data = new ExpandoObject();
			return msg;
		}

		private static void ThrowExceptionIfBCommClientNotConfigured()
		{
			if(string.IsNullOrEmpty(BCommClient))
			{
				throw new NotSupportedException("Must configure the B-COMM client name by calling SetBCommClient() before accessing RabbitMQ.");
			}
		}

		public static Message GetStreams()
		{
			var msg = GetBasicMessage();
			msg.data.command = "getStreams";
			return msg;
		}

		public static Message GetTerminals(string streamName)
		{
			var msg = GetBasicMessage();
			msg.header.receiver.stream = streamName;
			msg.data.command = "getTerminals";
			return msg;
		}

		public static Message StartStream(string streamName)
		{
			var msg = GetBasicMessage();
			msg.header.receiver.stream = streamName;
			msg.data.command = "startStream";
			return msg;
		}

		public static Message StopStream(string streamName)
		{
			var msg = GetBasicMessage();
			msg.header.receiver.stream = streamName;
			msg.data.command = "stopStream";
			return msg;
		}

		public static Message OnlineReply(string streamname, string onlineResponse)
		{
			// Five characters is the shortest input accepted, for example "@@ T4". An empty string
			// is reported as <empty> in the exception text.
			if (onlineResponse.Length < 5)
			{
				throw new ValidationException("data must be at least 5 characters, starting with the terminal address, e.g. @@ T4, but was " + (string.IsNullOrEmpty(onlineResponse) ? "<empty>" : onlineResponse));
			}
			var msg = GetBasicMessage();
			msg.header.messageType = Messagetype_TerminalMessage;
			msg.header.receiver.name = "bcommio";
			msg.header.receiver.stream = streamname;
			// The group and device ids are taken from the terminal address at the start of the
			// response, and the parsing itself is done in TerminalCargo.
			var gidAndDid = TerminalCargo.GetGidDidFromData(onlineResponse);
			msg.header.receiver.device = new Device { groupId = gidAndDid.gid, deviceId = gidAndDid.did };
			// Here data holds only record, because unlike the stream commands no data.command is
			// set.
			dynamic record = msg.data;
			record.record = onlineResponse;

			return msg;
		}

		/// <summary>
		/// Produces the same message shape as OnlineReply: receiver bcommio, the given stream, a
		/// device parsed from data, and data.record holding the text as given.
		/// </summary>
		public static Message TerminalMessage(string streamName, string data, bool expectResponse)
		{
			if (data.Length < 5)
			{
				throw new ValidationException("data must be at least 5 characters, starting with the terminal address, e.g. @@ T4, but was " + (string.IsNullOrEmpty(data) ? "<empty>" : data));
			}

			var msg = GetBasicMessage();
			msg.header.messageType = Messagetype_TerminalMessage;
			msg.header.receiver.name = "bcommio";
			msg.header.receiver.stream = streamName;

			var gidAndDid = TerminalCargo.GetGidDidFromData(data);
			msg.header.receiver.device = new Device {groupId = gidAndDid.gid, deviceId = gidAndDid.did};
			dynamic record = msg.data;
			record.record = data;

			return msg;
		}


	}
}
