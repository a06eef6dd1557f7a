/*
 * One inbox message: status, sender name and id, subject, content text, a content key, a parameter
 * list, creation time, message type, an attached item type with count, and a broadcast flag.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class MessageDto : DtoBase
	{
		/// <summary>
		/// The constructor is empty, so MessageParams starts null.
		/// </summary>
		public MessageDto()
		{

		}

		public InboxMessageStatus MessageStatus { get; set; }
		public string MessageFrom { get; set; }
		public string MessageFromId { get; set; }
		public string MessageSubject { get; set; }
		public string MessageContent { get; set; }
		public string MessageContentKey { get; set; }
		public List<string> MessageParams { get; set; }
		/// <summary>
		/// The creation time is held as a long, not a DateTime.
		/// </summary>
		public long MessageTimeCreated { get; set; }
		public eInboxMessageType MessageType { get; set; }
		public eItemTypeId ItemType { get; set; }
		public int ItemCount { get; set; }
		public bool IsBroadcast { get; set; }
	}
}
