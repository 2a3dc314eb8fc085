/*
 * Posts batches of action logs as JSON to the action-log endpoint, supplying the URI and request
 * body that the base sender's send methods use. The body wraps the logs with the session's element
 * id and the guideline type, serialized and converted to UTF-8 bytes.
 */
namespace LogModules.LogSender
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;
	using Zenject;

	public class ActionLogSender : LogSender<IActionLog>
	{
		private ISerializer _serializer;
		private IGuidelineTypes _guidelineTypes;
		private IEncoding _encoding;

		[Inject]
		protected void Init(ISerializer serializer, IGuidelineTypes guidelineTypes, IEncoding encoding)
		{
			this._serializer = serializer;
			this._guidelineTypes = guidelineTypes;
			this._encoding = encoding;
		}

		public class ActionLogsPOST
		{
			[JsonProperty(PropertyName = "elementId")]
			public string ElementId { get; set; }
			[JsonProperty(PropertyName = "type")]
			public string Type { get; set; }
			[JsonProperty(PropertyName = "actions")]
			public List<IActionLog> ActionLogs { get; set; }
		}

		protected override string BuildRequestURI()
		{
			return this._api.Url + "/privates/logs/display3d/actionlogs";
		}

		protected override byte[] FillRequestPost(List<IActionLog> logs)
		{
			ActionLogsPOST post = new ActionLogsPOST
			{
				ElementId = this.ElementId,
				ActionLogs = logs,
				Type = this._guidelineTypes.Guideline
			};

			try
			{
				// Any serializer or encoding failure is rethrown as ArgumentException; Send and
				// SendAsync in the base class catch it and report the batch as failed.
				return this._encoding.GetUTF8Bytes(this._serializer.Serialize(post, true, false));
			}
			catch (Exception e)
			{
				throw new ArgumentException("Could not generate post data for ActionLogSender request: " + e.Message, e);
			}
		}
	}
}
