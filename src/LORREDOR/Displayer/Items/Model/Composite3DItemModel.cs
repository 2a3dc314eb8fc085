using System;
using JetBrains.Annotations;

namespace LORREDOR.Displayer.Items.Model
{
    /// <summary>
    /// Adds no state or overrides; only its type tells it apart from a plain ItemModel.
    /// </summary>
    [Serializable]
    public class Composite3dItemModel : ItemModel
    {
        #region Constructors

        /// <summary>
        /// Initializes an empty instance
        /// </summary>
        [UsedImplicitly]
        public Composite3dItemModel()
        {
        }

        /// <summary>
        /// Copies an existing model
        /// </summary>
        /// <param name="model">The model to copy</param>
        public Composite3dItemModel(ItemModel model) : base(model)
        {
        }

        #endregion Constructors
    }
}
