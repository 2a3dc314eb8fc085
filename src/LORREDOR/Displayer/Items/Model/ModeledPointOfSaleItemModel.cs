/*
 * Model for modeled point-of-sale items that always reports the type "ModeledPointOfSale", the
 * external id "-1" and valid. Unlike ItemModel's checks, it needs no library entry.
 */
using UnityEngine;
using System;

using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class ModeledPointOfSaleItemModel : ModifiableItemModel
    {
        public override string GetItemType() {
            return "ModeledPointOfSale";
        }

        public override string GetExternalId()
        {
            return "-1";
        }

        public override bool IsValid()
        {
            return true;
        }

        public ModeledPointOfSaleItemModel()
        {
        }
    }
}
