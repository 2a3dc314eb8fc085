/*
 * Shows the distance between the start and end handles of a MeasurementController as a label
 * created lazily through the UI controller. Init styles the label, registers this object as a
 * listener so OnChange reruns UpdateMeasure, and turns the object so its forward points opposite
 * the given plane normal. UpdateMeasure formats the length in millimetres or imperial units, using
 * a unit string shared by all instances, and turns the object so its right axis runs along the
 * start-to-end axis. Update copies the handle positions to the label every frame.
 */
using System.IO;
using System.Xml.Serialization;

using UnityEngine;

using LORREDOR.Manipulation;
using LORREDOR.Utils;
using LORREDOR.Manipulation.Controller;
using LORREDOR.Manipulation.Renderer;
using LORREDOR.UI.Interface;

public class MeasurementManipulator : MonoBehaviour, IManipulatorRenderer, IManipulatorControllerListener
{
    /// <summary>
    /// The first access creates the label and _label stays null until then, so Init has to run
    /// before Update or Destroy use it directly.
    /// </summary>
    public IMeasureLabel Label {
        get
        {
            if (_label == null) {
                _label = UIMainController.Instance.MeasureLabelController.Create();
                _label.DrawInFront = true;
            }

            return _label;
        }
    }

    private IMeasureLabel _label;

    protected Manipulator m_manipulator;
	
	protected MeasurementController m_measurementController;
	
	protected Vector3 m_controllersAxisCenter;
	private float m_controllersAxisLength;
	/// <summary>
	/// The unit is shared by every instance and resolved in the first Awake; later instances keep
	/// that value.
	/// </summary>
	protected static string m_measureUnit = null;
	
	public void Init(string name, MeasurementController measurementController, Vector3 displayPlaneNormal, int pixelSize, Color color, bool drawInFront)
	{
	    Label.DrawInFront = drawInFront;
        _label.PixelSize = pixelSize;
        _label.Color = color;
	    
	    
		m_measurementController = measurementController;
		m_measurementController.AddListener(this);

		SetDisplayPlaneNormal(displayPlaneNormal);
	}
	
	public void SetDisplayPlaneNormal(Vector3 displayPlaneNormal)
	{
		Vector3 desiredForward = -displayPlaneNormal;
		Vector3 currentForward = transform.forward;
		float dot = Vector3.Dot(currentForward, desiredForward);
		// Rotating by the angle about the cross product aligns forward with the target, but when
		// the two are nearly opposite the cross product degenerates, so a 180 degree turn about up
		// is used instead.
		if (dot > -1.0f + MathUtils.dotEpsilon) {
			float angle = Vector3.Angle(currentForward, desiredForward);
			Vector3 axis = Vector3.Cross(currentForward, desiredForward);
			transform.Rotate(axis, angle, Space.World);
		} else {
			transform.Rotate(transform.up, 180.0f, Space.World);
		}
	}
	
	protected virtual void Awake()
	{
		if (m_measureUnit == null) {
			if (GuidelineManager.GetInstance() != null) {
				m_measureUnit = GuidelineManager.GetInstance().GetUserMeasureUnit();
			} else {
				m_measureUnit = "mm";
			}
		}
	}
	
	protected virtual void Start ()
	{
		UpdateMeasure();
	}
	
	protected virtual void Update ()
	{
		_label.StartPosition = m_measurementController.Start.ControlledTransformPositionWithOffset;
	    _label.EndPosition = m_measurementController.End.ControlledTransformPositionWithOffset;
	}

	private void UpdateMeasure()
	{
	    string measureLabel;
		// Any unit string other than exactly "mm" gives imperial formatting.
		if (m_measureUnit == "mm") {
			measureLabel = MathUtils.FormatLengthMetric(m_measurementController.Measure, MathUtils.MetricLengthFormat.Millimeters);
		} else {
			measureLabel = MathUtils.FormatLengthImperial(m_measurementController.Measure);
		}
	    _label.Text = measureLabel;
		
		Vector3 axis = m_measurementController.End.ControlledTransform.position - m_measurementController.Start.ControlledTransform.position;
		m_controllersAxisLength = axis.magnitude;
		// Below 0.001 units the axis direction is unreliable, so the centre, orientation and label
		// normal keep their previous values while the length is still updated.
		if (m_controllersAxisLength > 0.001f) {
			m_controllersAxisCenter = 0.5f * (m_measurementController.Start.ControlledTransform.position + m_measurementController.End.ControlledTransform.position);
			Vector3 normalizedAxis = axis / m_controllersAxisLength;
			Vector3 desiredRight = normalizedAxis;
			Vector3 currentRight = transform.right;
			float dot = Vector3.Dot(currentRight, desiredRight);
			if (dot > -1.0f + MathUtils.dotEpsilon) {
				float angle = Vector3.Angle(currentRight, desiredRight);
				Vector3 rotateAxis = Vector3.Cross(currentRight, desiredRight);
				transform.Rotate(rotateAxis, angle, Space.World);
			} else {
				transform.Rotate(transform.up, 180.0f, Space.World);
			}
			_label.Normal = transform.forward;
		}
	}

	public virtual void OnChange(Manipulator manipulator, ManipulatorController controller)
	{
		UpdateMeasure();
	}
	
	public virtual void OnEnable()
	{
		enabled = true;
		if (_label != null) {
		    _label.IsEnabled = true;
		}
	}
	
	public virtual void OnDisable()
	{
		enabled = false;
		if (_label != null) {
		    _label.IsEnabled = false;
		}
	}
	
	public Manipulator Manipulator
	{
		get { return m_manipulator; }
		set { m_manipulator = value; }
	}
	
	public virtual void Destroy()
	{
		Destroy(gameObject);
		_label.Dispose();
	}
}
