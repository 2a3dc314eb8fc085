/*
 * Model for a bay that records where it came from in provenanceId and provenanceType attributes.
 * It is always valid, is tagged Bay, and always writes its metadata.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class BayItemModel : ItemModel
    {
        [XmlIgnore]
        public string ProvenanceId { get; private set; }

        [XmlAttribute("provenanceId")]
        public string sProvenanceId
        {
            get => ProvenanceId;

            set => ProvenanceId = value;
        }

        [XmlIgnore]
        public BayProvenanceType ProvenanceType { get; private set; }

        [XmlAttribute("provenanceType")]
        public string sProvenanceType
        {
            // On read, a value that fails to parse is logged, and ProvenanceType becomes the
            // enum's default because TryParse sets v to default on failure.
            get => ProvenanceType.ToString();

            set
            {
                if (!Enum.TryParse(value, out BayProvenanceType v))
                {
                    Logger.LogError("ProvenanceType: Could not deserialize enum value from " + value);
                }

                ProvenanceType = v;
            }
        }

        public BayItemModel()
        {
        }

        public BayItemModel(string provenanceId, BayProvenanceType provenance)
        {
            ProvenanceId = provenanceId;
            ProvenanceType = provenance;
        }

        /// <summary>
        /// Leaves ProvenanceId null and ProvenanceType at its default; only the BayItemModel copy
        /// constructor carries provenance over.
        /// </summary>
        public BayItemModel(ItemModel model) : base(model)
        {
        }

        public BayItemModel(BayItemModel model) : base(model)
        {
            ProvenanceId = model.ProvenanceId;
            ProvenanceType = model.ProvenanceType;
        }

        public override bool IsValid()
        {
            return true;
        }

        public override string GetItemType()
        {
            return "Bay";
        }

        public override string GetExternalId()
        {
            return "-1";
        }

        public override bool ShouldSerialize()
        {
            // Returning true writes the metadata block for every bay, so its provenance is always
            // saved.
            return true;
        }
    }
}
