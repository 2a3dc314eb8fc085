/*
 * Posts batches of technical logs as JSON to the tech-log endpoint, giving the base sender its URI
 * and request body. The body carries the session's element id, the logs and a type label chosen
 * from the session context.
 */
namespace LogModules.LogSender
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;
	using Zenject;

	public class TechLogSender : LogSender<ITechLog>
	{
		private ISerializer _serializer;
		private ISessionInfo _sessionInfo;
		private IItemTypes _itemTypes;
		private IGuidelineTypes _guidelineTypes;
		private IEncoding _encoding;

		[Inject]
		private void Init(ISerializer serializer, ISessionInfo sessionInfo, IItemTypes itemTypes, IGuidelineTypes guidelineTypes, IEncoding encoding)
		{
			this._serializer = serializer;
			this._sessionInfo = sessionInfo;
			this._itemTypes = itemTypes;
			this._guidelineTypes = guidelineTypes;
			this._encoding = encoding;
		}

		public class TechLogsPOST
		{
			[JsonProperty(PropertyName = "type")]
			public string Type { get; set; }
			[JsonProperty(PropertyName = "elementId")]
			public string ElementId { get; set; }
			[JsonProperty(PropertyName = "logs")]
			public List<ITechLog> TechLogs { get; set; }
		}

		protected override string BuildRequestURI()
		{
			return this._api.Url + "/privates/logs/display3d/techlogs";
		}

		protected override byte[] FillRequestPost(List<ITechLog> techLogs)
		{
			TechLogsPOST techLogsPost = new TechLogsPOST
			{
				ElementId = this.ElementId,
				TechLogs = techLogs,
				Type = _sessionInfo.GuidelineContext ? this._guidelineTypes.Guideline : this._itemTypes.CompositeObject3D.Name
			};

			try
			{
				return this._encoding.GetUTF8Bytes(this._serializer.Serialize(techLogsPost, true, false));
			}
			catch (Exception e)
			{
				// Serialization or encoding failures become ArgumentException, which the base send
				// methods catch and treat as a failed send.
				throw new ArgumentException("Could not generate post data for TechLogSender request: " + e.Message, e);
			}
		}
	}
}
