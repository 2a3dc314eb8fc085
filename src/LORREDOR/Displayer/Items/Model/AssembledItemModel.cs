/*
 * Model for an assembled item: it is always valid, is tagged AssembledItem in the XML, and always
 * reports external id -1.
 */
using System;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class AssembledItemModel : ItemModel
    {
        public AssembledItemModel()
        {
        }

        public AssembledItemModel(ItemModel model) : base(model)
        {
        }

        public override bool IsValid()
        {
            return true;
        }

        public override string GetItemType()
        {
            return "AssembledItem";
        }

        public override string GetExternalId()
        {
            return "-1";
        }
    }
}
