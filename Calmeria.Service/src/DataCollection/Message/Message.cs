/*
 * Models a JSON message envelope made of a header, free-form data and a response, and serializes
 * it with Json.NET. The header names a sender and a receiver, and each of them can also address a
 * client, a stream and a device.
 */
using System;
using Newtonsoft.Json;

namespace Calmeria.Service.DataCollection.Message
{
	public class Message
	{
		public Header header = new Header();

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public dynamic data;

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public dynamic response;

		public string AsJson()
		{
			// Fields still at their type's default are left out, so an unset transactionId, a
			// false hasAlternativeId or an empty serverUUID does not appear in the JSON.
			JsonSerializerSettings settings = new JsonSerializerSettings() { DefaultValueHandling = DefaultValueHandling.Ignore };
			return JsonConvert.SerializeObject(this, settings);
		}

		public override string ToString()
		{
			return AsJson();
		}
	}

	public class Header
	{
		public Guid transactionId;
		public SenderReceiver sender = new SenderReceiver();
		public SenderReceiver receiver = new SenderReceiver();
		public string messageType;
		public DateTime timestamp = DateTime.UtcNow;
	}

	public class Device
	{
		public string name;
		public string type;

		/// <summary>
		/// Include overrides the Ignore setting in AsJson, so a group or device id of 0 is still
		/// written.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public int groupId = 0;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public int deviceId = 0;
		public bool hasAlternativeId;
	}
	
	public class SenderReceiver
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string name;

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public Guid serverUUID;

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string client;

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string stream;

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public Device device;
	}
}
