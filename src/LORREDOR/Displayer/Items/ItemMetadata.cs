/*
 * Defines the XML shape of an item's metadata: a metadata root holding a Metadata3D element whose
 * model list is serialized by runtime type, with each listed model type written under its own
 * element name. ItemSerializer fills the single model slot through Model before serializing it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Modifier;

namespace LORREDOR.Displayer.Items
{
    /// <summary>
    ///     The metadata used in XMLs for all items
    ///     a metadata can hold multiple models, to account
    ///     for models with heterogeneous information
    /// </summary>
    [XmlRoot("metadata")]
    public class ItemMetadata
    {
        /// <summary>
        /// Initialized here so a new ItemMetadata always has a Metadata3D, and therefore a models
        /// list, ready for the Model setter.
        /// </summary>
        public Metadata3D metadata3D = new Metadata3D();

        /// <summary>
        ///     A metadata3d element in the XML
        /// </summary>
        public class Metadata3D
        {
            /// <summary>
            ///     XMLs support a list of model3D
            /// </summary>
            [XmlArray(ElementName = "model")]
            [XmlArrayItem(typeof(BayHookItemModel))]
            [XmlArrayItem(typeof(BayShelfItemModel))]
            [XmlArrayItem(typeof(BayVerticalSeparatorItemModel))]
            [XmlArrayItem(typeof(BayRightSideItemModel))]
            [XmlArrayItem(typeof(BayLeftSideItemModel))]
            [XmlArrayItem(typeof(BayFooterItemModel))]
            [XmlArrayItem(typeof(BayHeaderItemModel))]
            [XmlArrayItem(typeof(BayBackPanelItemModel))]
            [XmlArrayItem(typeof(BayItemModel))]
            [XmlArrayItem(typeof(AssembledItemModel))]
            [XmlArrayItem(typeof(Composite3dItemModel))]
            [XmlArrayItem(typeof(ModeledPointOfSaleItemModel))]
            [XmlArrayItem(typeof(ModifiableItemModel))]
            [XmlArrayItem(typeof(DummyLibItemModel))]
            [XmlArrayItem(typeof(G2dItemModel))]
            [XmlArrayItem(typeof(MultiShapeItemModel))]
            [XmlArrayItem(typeof(AnimatedItemModel))]
            [XmlArrayItem(typeof(InternalItemModel))]
            [XmlArrayItem(typeof(ItemModel))]
            public List<ISerializableItem> models;

            /// <summary>
            /// Kept out of the XML so the list is written only once. The getter returns the first
            /// model, or null when the list is null or empty. The setter overwrites index 0, or
            /// appends when the list is empty, so repeated sets keep the list at one entry.
            /// </summary>
            [XmlIgnore]
            public ISerializableItem Model
            {
                get
                {
                    if (models != null && models.Count > 0)
                        return models[0];
                    return null;
                }
                set
                {
                    if (models.Count > 0)
                    {
                        models[0] = value;
                    }
                    else
                    {
                        models.Add(value);
                    }
                }
            }

            public Metadata3D()
            {
                // A capacity of 1 matches the single-model use through Model.
                models = new List<ISerializableItem>(1);
            }
        }
    }
}
