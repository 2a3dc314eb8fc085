/*
 * Describes one variant of an item, built by Json.NET through the marked constructor and then
 * completed with the remaining keys. The constructor derives crop data from the variant's size.
 * Size, the 3D model, pivot, up direction and y offset are derived lazily or on each read from the
 * shape type, variant type and dimensions.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using UnityEngine;

public class VariantInfo : IVariantInfo
{

	enum Orientation
	{
		[EnumMember( Value = "vertical" )]
		VERTICAL,
		[EnumMember( Value = "horizontal" )]
		HORIZONTAL,
	}

	public const int MAX_EDGE_ROUNDING_LEVEL = 5;

	public Color Color { get; set; } = Color.white;

	public class VariantInfoCreationException : Exception
	{
		public VariantInfoCreationException(string message, Exception inner) : base(message, inner) { }
		public VariantInfoCreationException(string message) : base(message) { }
	}

    /// <summary>
    /// Json.NET matches these parameters to JSON keys by name; id, orientation, edgeRounding and
    /// model3d are set after the constructor returns. _dimensions and Type must be assigned before
    /// CropData is built, because Size reads both. With null dimensions on a variant that is not
    /// SPECIFIC_3DMODEL, Size throws VariantInfoCreationException, which the ArgumentException
    /// handler does not catch.
    /// </summary>
    [JsonConstructor]
    public VariantInfo(string name, CropArea cropArea, Dimensions dimensions, VariantType type, ShapeType shapeType) {
        Name = name;
        _dimensions = dimensions;
        CropArea = cropArea;
        Type = type;
	    ShapeType = shapeType;

	    try
	    {
		    if ( Type != VariantType.SPECIFIC_3DMODEL && CropArea != null)
		    {
			    CropData = new CropData(Size, CropArea.Center, CropArea.Size, this.CropArea.TopLeftOrigin);
		    }
	    }
	    catch ( ArgumentException e )
	    {
		    // Only ArgumentException is wrapped, with a message such as "Could not create variant
		    // [HANGING]name: ...".
		    throw new VariantInfoCreationException("Could not create variant [" + ShapeType.ToString() + "]" + Name + ": " + e.Message, e);
	    }
    }

	[JsonProperty(PropertyName = "id")]
	public string Id { get; private set; }

	[JsonProperty(PropertyName = "name")]
	public string Name { get; private set; }

    [JsonProperty( PropertyName = "type" )]
    [JsonConverter( typeof( StringEnumConverter ) )]
    public VariantType Type { get; private set; }

    [JsonProperty( PropertyName = "shapeType" )]
    [JsonConverter( typeof( StringEnumConverter ) )]
    public ShapeType ShapeType { get; private set; }

    [JsonProperty(PropertyName = "orientation")]
    private Orientation _orientation { get; set; } = Orientation.HORIZONTAL;

	private Vector3? _size = null;
	public Vector3 Size
	{
		get
		{
			// Computed once and cached; a SPECIFIC_3DMODEL variant without dimensions gets a zero
			// vector.
			if (_size != null)
				return (Vector3)_size;

			if (_dimensions == null && Type != VariantType.SPECIFIC_3DMODEL)
			{
				throw new VariantInfoCreationException("No dimensions specified for variant " + this );
			}

			_size = new Vector3(Width, Height, Depth);
			return (Vector3)_size;
		}
	}

	private Model3D _model3D;
	private bool _model3DHandled = false;

	public IModel3D Model3D
	{
		get
		{
			// Checked on every read, before the cache: a plane variant with no model info always
			// gets null.
			if(_modelInfos == null && Type == VariantType.ORIENTED_PLANE)
				return null;

			if(_model3DHandled)
				return _model3D;

			try
			{
				// A null model id makes the Model3D constructor throw. The error is logged and
				// null is cached through _model3DHandled, so creation is not retried.
				_model3D = new Model3D(_modelInfos?.Id, Type == VariantType.SPECIFIC_3DMODEL ? Model3DType.SPECIFIC : Model3DType.ORIENTED_PLANE);
			}
			catch(Exception e)
			{
				Logger.LogError( "Variant "+Id+" Model3D could not be created :\n"+e.Message );
			}

			_model3DHandled = true;
			return _model3D;
		}
	}

	public IImageLocation TextureLocation { get; set; }

	[JsonProperty(PropertyName = "cropArea")]
	public CropArea CropArea { get; private set; }

	[JsonProperty(PropertyName = "edgeRounding")]
	private float _edgeRoundingPercent = 0.0f;
	public int EdgeRoundingLevel
	{
		// Scales the fraction by 5 and rounds half to even: 1 gives 5, and 0.5 gives 2 rather than
		// 3.
		get { return (int)Math.Round( _edgeRoundingPercent * MAX_EDGE_ROUNDING_LEVEL); }
	}

	public bool IsDefault { get; set; } = false;

	[JsonProperty(PropertyName = "model3d")]
	private Model3DInfos _modelInfos;

	[JsonProperty(PropertyName = "dimensions")]
	private Dimensions _dimensions;

	private float Width
	{
		get
		{
			if (_dimensions?.Width != null)
			{
				return _dimensions.Width.MM / 1000;
			}

			return 0;
		}
	}

	private float Height
	{
		get
		{
			if (_dimensions?.Height != null)
			{
				return _dimensions.Height.MM / 1000;
			}

			return 0;
		}
	}

	private float Depth
	{
		get
		{
			if (_dimensions?.Depth != null)
			{
				return _dimensions.Depth.MM / 1000;
			}

			return 0;
		}
	}

	public Vector3 ModelPivot
	{
		get
		{
			switch ( ShapeType )
			{
				case ShapeType.HANGING:
					return new Vector3( .5f, 1, .5f );

				default:
					return new Vector3( .5f, 0, .5f );
			}
		}
	}

	public Direction ModelUp
		{
		get
		{
			if ( ShapeType == ShapeType.HANGING || _orientation == Orientation.VERTICAL)
			{
				return Direction.ZUp;
			}
			return Direction.Up;
		}
	}

	public float YOffset => (ShapeType == ShapeType.HANGING) ? .06f : 0;

	public override string ToString()
	{
		return $"\"{Name}\"( Id : {Id}, Type : {Type.ToString()}, ShapeType : {ShapeType.ToString()} )";
	}

	public ICropData CropData { get; private set; }
}
