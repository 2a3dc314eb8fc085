/*
 * Builds a placeable shelf item from a guideline XML document held by SceneManager, turning each
 * "bay" node and its nested parts into a tree of GameObjects sized and placed from millimetre
 * attributes. CreateVisualRepresentation first scans the bays to count them, find their mean
 * centre and collect missing bay themes. Once those themes load, it builds the part hierarchy
 * under a "baysRoot" transform. When a multi-bay item finishes loading, OnLoaded splits it into
 * one G2dItem per bay, each limited by BayIndex. This item then marks itself deleted, hands its
 * children to the bays that contain them, and completes loading once every bay has reported back.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Utils;
using LORREDOR.Displayer;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Themes;
using LORREDOR.UI.Interface;

[AddComponentMenu("LORREDOR/Displayer/Scene/Items/Behaviours/G2dItem")]
public class G2dItem : VisibleItem
{
	#region Public properties
	public XmlNode XmlDocument
	{
		get { return m_xmlDocument; }
	}

	public int BaysCount
	{
		get { return m_baysCount; }
	}

	public Vector3 BaysLocalCenter
	{
		get { return m_baysLocalCenter; }
	}
	#endregion

	public override bool CanHaveBlisterBehaviour { get { return false; } }

	/// <summary>
	/// Copies the bay scan results and theme id from the reference item, then fetches the guideline
	/// document again by this item's own model ids.
	/// </summary>
	public override void OnPostClone(Node referenceNode)
	{
		base.OnPostClone(referenceNode);

		G2dItem g2dReferenceNode = referenceNode as G2dItem;

		if (g2dReferenceNode != null)
		{
			m_baysCount = g2dReferenceNode.m_baysCount;
			m_baysLocalCenter = g2dReferenceNode.m_baysLocalCenter;
			m_bayThemeId = g2dReferenceNode.m_bayThemeId;
		}
		m_xmlDocument = SceneManager.GetInstance().GetGuideline2dDocument(m_g2dItemModel.ExternalId, m_g2dItemModel.Index);
	}

	/// <summary>
	/// If the model is not a G2dItemModel, the item destroys itself at once and disables the
	/// component, because every later step reads m_g2dItemModel.
	/// </summary>
	public override void Init(int id, ItemModel itemModel)
	{
		base.Init(id, itemModel);

		m_g2dItemModel = itemModel as G2dItemModel;

		if (m_g2dItemModel == null)
		{
			Logger.LogError("Unable to init G2dItem as data model is undefined!\n", null);
			DestroySelf(immediate: true);
			enabled = false;
		}
	}
		
	/// <summary>
	/// Callbacks are combined into one multicast delegate and are never removed, so each fires on
	/// every OnLoaded call, including the second one that ends a bay split.
	/// </summary>
	public void AddOnG2dLoadedCallback(Action<G2dItem> callback)
	{
		if (_onG2dLoadedCallback == null)
		{
			_onG2dLoadedCallback = callback;
		}
		else
		{
			_onG2dLoadedCallback += callback;
		}
	}

	/// <summary>
	/// Polls at the end of each frame, re-reading Parent every time. When the parent reports
	/// loaded, it calls CreateVisualRepresentation again, which repeats its own parent check.
	/// </summary>
	private IEnumerator WaitForParentLoaded(Action<IVisualRepresentation> onVisualRepresentationCreated)
	{
		Item parentItem = Parent as Item;

		while (parentItem.IsLoaded == false)
		{
			yield return new WaitForEndOfFrame();
			parentItem = Parent as Item;
		}
		CreateVisualRepresentation(onVisualRepresentationCreated);
		yield break;
	}

	protected override void CreateVisualRepresentation(Action<IVisualRepresentation> onVisualRepresentationCreated)
	{
		Item parentItem = Parent as Item;
		// Waits only for a loaded-pending parent with a real id; a parent with id -1, as created
		// by BreakBays, does not delay creation.
		if (parentItem != null && parentItem.IsLoaded == false && parentItem.m_id != -1)
		{
			StartCoroutine(WaitForParentLoaded(onVisualRepresentationCreated));
			return;
		}
		// Each failure path below still invokes the callback with null, so the caller always
		// receives an answer.
		XmlNode xmlDocument = SceneManager.GetInstance().GetGuideline2dDocument(m_g2dItemModel.ExternalId, m_g2dItemModel.Index);

		if (xmlDocument == null)
		{
			Logger.LogError("Unable to download G2dItem document for G2d item : " + m_id + " type : " + (m_g2dItemModel.LibEntry != null ? m_g2dItemModel.LibEntry.CatalogItem.Id : "Guideline") + ". Destroying item\n", this);
			onVisualRepresentationCreated(null);
			return;
		}
		m_xmlDocument = xmlDocument;

		XmlNode childrenNode = xmlDocument.GetXmlNode("children");

		if (childrenNode == null)
		{
			Logger.LogWarning("Nothing to generate for 2d guideline : " + m_id + "\n", null);
			onVisualRepresentationCreated(null);
			return;
		}

		// Only the centre is reset here. m_baysCount keeps counting from its current value, which
		// is zero on a fresh item.
		m_baysLocalCenter = Vector3.zero;
		Vector3 nodePosition = Vector3.zero;
		Vector3 nodeSize = Vector3.zero;

		List<string> bayThemesIdList = new List<string>();

		bool didParseBayNode = false;
		foreach (XmlNode node in childrenNode.ChildNodes)
		{
			//We only want to create bays from their document
			if (node.Name.ToLower().Equals("bay") == true)
			{
				// A negative BayIndex takes every bay; otherwise only the bay whose position among
				// bay nodes equals BayIndex is used. With BayIndex 1, the first bay just bumps the
				// count from 0 to 1, and the second bay matches.
				if (m_g2dItemModel.BayIndex < 0 || m_g2dItemModel.BayIndex == m_baysCount)
				{
					XmlAttribute themeIdAttribute = node.Attributes["themeId"];

					if (themeIdAttribute != null)
					{
						string themeId = themeIdAttribute.Value;

						// Collects each theme the AssetManager lacks, once, so RequestBayThemes
						// can fetch them before any part is built.
						if (AssetManager.GetInstance().HasBayTheme(themeId) == false && bayThemesIdList.Contains(themeId) == false)
						{
							bayThemesIdList.Add(themeId);
						}
					}
					nodePosition = ParseNodePosition(node);
					nodeSize = ParseNodeSize(node);

					// Bay centre in metres, at the bay's x/z middle and half its height. For x=0,
					// width=1000, depth=600 it is (0.5, h/2, 0.3).
					Vector3 bayLocalCenter = new Vector3(nodePosition.x + 0.5f * nodeSize.x, 0.5f * nodeSize.y, nodePosition.z + 0.5f * nodeSize.z);
					m_baysLocalCenter += bayLocalCenter;

					// In single-bay mode, the accumulated centre is exactly this bay's centre, and
					// the count is forced to 1 so OnLoaded does not split again.
					if (m_g2dItemModel.BayIndex == m_baysCount)
					{
						m_baysCount = 1;
						didParseBayNode = true;
						break;
					}
				}
				// Skipped bays are still counted, so m_baysCount tracks the ordinal of the next
				// bay node.
				didParseBayNode = true;
				++m_baysCount;
			}
			else
			{
				Logger.LogWarning(Model.GetExternalId() + " - Child node is not a bay node : " + node.Name + ". It will be ignored, along with its children\n", null);
			}
		}

		// A document with no bay node is refused with a user notification.
		if (!didParseBayNode)
		{
			Logger.LogWarning("G2dItem: " + Model.GetExternalId() + " does not have any bays, it cannot be imported \n", null);
			NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "guideline.3d.notification.canvasNotSupported", 4f), NotificationSkin.Basic, true);
			onVisualRepresentationCreated(null);
			return;
		}

		// Turns the sum of bay centres into their mean. For two bays centred at x 0.5 and 1.5, the
		// mean is x 1.0.
		if (m_baysCount > 1)
		{
			m_baysLocalCenter /= m_baysCount;
		}

		// Building waits until the requested themes are available. Any exception during building
		// is logged and reported as a null representation.
		AssetManager.GetInstance().RequestBayThemes(bayThemesIdList, () =>
		{
			try
			{
				IVisualRepresentation visualRepresentation = CreateVisualRepresentation();
				onVisualRepresentationCreated.Invoke(visualRepresentation);
			}
			catch (Exception e)
			{
				Logger.LogError("Could not create visual representation for G2DItem " + m_id + "\n" + e, null);
				onVisualRepresentationCreated.Invoke(null);
			}
		});
	}

	public override void OnLoaded(bool success)
	{
		if (success)
		{
			//If we have to break bays we create new g2d items below the current item.
			//If so, we destroy the current item.
			//The new items are created from their own xml document and we put them at the correct position.
			if (!IsDeleted && BaysCount > 1)
			{
				// Returns before base.OnLoaded and the callbacks. OnG2dFromBayLoaded later calls
				// OnLoaded(true) again, and with IsDeleted set that call takes the normal branch.
				BreakBays();
				return;
			}
			else
			{
				UpdateBoundsFull();

				if (m_g2dItemModel.UpAxisMapping != UpAxisMapping.Up)
				{
					SetUpAxis(m_g2dItemModel.UpAxisMapping, false, true);
				}
			}
		}
		// The failure path skips bounds and axis setup but still runs base.OnLoaded and the
		// callbacks, then destroys the item after a short delay.
		base.OnLoaded(success);

		if (_onG2dLoadedCallback != null)
		{
			_onG2dLoadedCallback(this);
		}

		if (!success)
		{
			StartCoroutine(DestroyOnNextFrame());
		}
	}

	/// <summary>
	/// Waits for two frame ends before destroying, letting the callbacks just fired finish with the
	/// item first.
	/// </summary>
	private IEnumerator DestroyOnNextFrame()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		DestroySelf(immediate: true);
		yield break;
	}

	/// <summary>
	/// Builds the visual synchronously from m_xmlDocument, which the public
	/// CreateVisualRepresentation stores before calling this.
	/// </summary>
	private IVisualRepresentation CreateVisualRepresentation()
	{
		GameObject root = new GameObject("baysRoot");
		Transform rootTransform = root.transform;
		rootTransform.parent = m_transform;
		// Offset and scale from the model apply to all generated parts at once through this root.
		rootTransform.localPosition = m_g2dItemModel.PositionOffset;
		rootTransform.localRotation = Quaternion.identity;
		rootTransform.localScale = m_g2dItemModel.AssetScale;

		XmlNode childrenNode = m_xmlDocument.GetXmlNode("children");
		SearchPartsToCreate(childrenNode, rootTransform);

		// The variant's size is the combined bounds of everything generated, so it includes all
		// bays or only the filtered one.
		Bounds rootBounds = rootTransform.GetHierarchicalBounds();
		Vector3 modelSize = rootBounds.size;

		IVariant variant = new Variant("0", "0", rootTransform, modelSize, false, true);

		return new VisualRepresentation(new List<IVariant> { variant });
	}

	/// <summary>
	/// Walks the document depth-first in document order, an order that GenerateGuideline2dPart
	/// relies on for its bay counter and current theme id.
	/// </summary>
	private void SearchPartsToCreate(XmlNode rootNode, Transform parentTransform)
	{
		foreach (XmlNode node in rootNode.ChildNodes)
		{
			Transform nodeTransform = null;
			GenerateGuideline2dPart(node, parentTransform, ref nodeTransform);

			// Nodes that produce no transform of their own, such as holders or skipped parts, pass
			// their parent on to their parts and children.
			if (nodeTransform == null)
			{
				nodeTransform = parentTransform;
			}

			// Each entry under "parts" is generated under the node's transform, and any "children"
			// of a part recurse from that part's transform.
			XmlNode partsNode = node.GetXmlNode("parts");
			if (partsNode != null)
			{
				foreach (XmlNode partNode in partsNode)
				{
					Transform partsTransform = null;
					GenerateGuideline2dPart(partNode, nodeTransform, ref partsTransform);

					if (partsTransform == null)
					{
						partsTransform = nodeTransform;
					}

					XmlNode childrenNode = partNode.GetXmlNode("children");

					if (childrenNode != null)
					{
						SearchPartsToCreate(childrenNode, partsTransform);
					}
				}
			}

			XmlNode children = node.GetXmlNode("children");
			if (children != null)
			{
				SearchPartsToCreate(children, nodeTransform);
			}
		}
	}

	/// <summary>
	/// Attributes are in millimetres and end up in metres. The y value is negated so that document
	/// y grows downward, for example y=200 gives -0.2. Missing attributes stay 0.
	/// </summary>
	private Vector3 ParseNodePosition(XmlNode node)
	{
		Vector3 position = Vector3.zero;

		string attributeValue = null;
		if (node.HasAttribute("x", out attributeValue) == true)
		{
			position.x = float.Parse(attributeValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
		}
		if (node.HasAttribute("y", out attributeValue) == true)
		{
			position.y = -float.Parse(attributeValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
		}
		if (node.HasAttribute("z", out attributeValue) == true)
		{
			position.z = float.Parse(attributeValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
		}

		position /= 1000f;

		return position;
	}

	private Vector3 ParseNodeSize(XmlNode node)
	{
		Vector3 size = Vector3.zero;

		string attributeValue = null;
		if (node.HasAttribute("width", out attributeValue) == true)
		{
			size.x = float.Parse(attributeValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
		}
		if (node.HasAttribute("height", out attributeValue) == true)
		{
			size.y = float.Parse(attributeValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
		}
		if (node.HasAttribute("depth", out attributeValue) == true)
		{
			size.z = float.Parse(attributeValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
		}

		size /= 1000f;

		return size;
	}

	/// <summary>
	/// Skips or builds one node, and returns through generatedTransform the transform that its
	/// descendants should attach to; it stays null when no group object is created.
	/// </summary>
	public void GenerateGuideline2dPart(XmlNode partNode, Transform parentTransform, ref Transform generatedTransform)
	{
		string partName = partNode.Name.ToLower();

		// Semicolons on both sides make this an exact token match, so "zone" does not hide
		// "shelfzone" by substring.
		if (m_hideList.Contains(";" + partName + ";") == true)
		{
			return;
		}
		Vector3 localPosition = ParseNodePosition(partNode);
		Vector3 size = ParseNodeSize(partNode);

		// Any other part with a dimension under Mathf.Epsilon is dropped, and its descendants
		// attach to the parent.
		if (!partName.Equals("visual") && !partName.Equals("shelffront"))
		{
			if (size.x < Mathf.Epsilon || size.y < Mathf.Epsilon || size.z < Mathf.Epsilon)
			{
				return;
			}
		}

		// The bay counter must advance before the BayIndex filter below. The first bay becomes 0,
		// matching the BayIndex 0 that BreakBays gives the first split item. Parts nested in a bay
		// then share that bay's index.
		if (partName.Equals("bay"))
		{
			++m_currentBayDocumentIndex;
		}

		// In single-bay mode this drops every node outside the selected bay, including those
		// before the first bay, which still sit at index -1.
		if (m_g2dItemModel.BayIndex >= 0 && m_g2dItemModel.BayIndex != m_currentBayDocumentIndex)
		{
			return;
		}

		if (partName.Equals("shelftester"))
		{
			return;
		}

		if (partName.Equals("shelfproduct"))
		{
			return;
		}

		if (partName.Equals("shelffront"))
		{
			return;
		}

		if (partName.Equals("bay"))
		{
			GameObject partObject = new GameObject("Bay");

			generatedTransform = partObject.transform;
			generatedTransform.parent = parentTransform;
			// Subtracting the mean bay centre on x and z centres the bays around the root's
			// origin.
			generatedTransform.localPosition = localPosition + new Vector3(-m_baysLocalCenter.x, 0f, -m_baysLocalCenter.z);
			generatedTransform.localRotation = Quaternion.identity;
			generatedTransform.localScale = Vector3.one;

			// The theme stays in force for all parts generated after this bay until the next bay
			// node, because CreatePartObject reads this field.
			m_bayThemeId = "-1";

			XmlAttribute bayThemeIdAttribute = partNode.Attributes["themeId"];
			if (bayThemeIdAttribute != null)
			{
				m_bayThemeId = bayThemeIdAttribute.Value;
			}
		}
		else if (partName.Equals("blisterbox"))
		{
			GameObject root = new GameObject("BlisterBox");
			generatedTransform = root.transform;
			generatedTransform.parent = parentTransform;
			generatedTransform.localPosition = localPosition;
			generatedTransform.localRotation = Quaternion.identity;
		}
		else if (partName.Equals("blisterholders"))
		{
			// A group for blister holders. Each non-lightbox child becomes a front hanger whose
			// length is the absolute z of that child, its size.y is zero, and its name is
			// "blister".
			GameObject root = new GameObject("BlisterHolders");
			generatedTransform = root.transform;
			generatedTransform.parent = parentTransform;
			generatedTransform.localPosition = localPosition;
			generatedTransform.localRotation = Quaternion.identity;

			XmlNode children = partNode.GetXmlNode("children");
			if (children != null)
			{
				float holderDepth = 0;
				foreach (XmlNode childNode in children)
				{
					if (childNode.Name.ToLower().Equals("lightbox") == false)
					{
						Vector3 childPosition = ParseNodePosition(childNode);
						Vector3 childSize = ParseNodeSize(childNode);
						holderDepth = Mathf.Abs(childPosition.z);

						CreateHolder(generatedTransform, childPosition, new Vector3(childSize.x, 0f, holderDepth), HolderType.HangerFront, "blister");
					}
				}
			}
		}
		else if (partName.Equals("hangerfront") || partName.Equals("blister"))
		{
			// Holders set no generatedTransform, so their descendants attach to parentTransform.
			CreateHolder(parentTransform, localPosition, size, HolderType.HangerFront, partName);
		}
		else if (partName.Equals("hangerside"))
		{
			CreateHolder(parentTransform, localPosition, size, HolderType.HangerSide, partName);
		}
		else
		{
			// The original-case node name is used for the theme part lookup and for the object
			// name.
			GameObject partObject;
			CreatePartObject(partNode.Name, out partObject, parentTransform);
			generatedTransform = partObject.transform;

			Bounds objBounds = partObject.GetComponentInChildren<MeshFilter>().sharedMesh.bounds;
			Vector3 extents = objBounds.extents;

			// Stretches the mesh to the document size. For a 1000×20×400 mm part on a 2 m cube
			// mesh, the scale is (0.5, 0.01, 0.2).
			Vector3 scale = new Vector3(size.x / objBounds.size.x, size.y / objBounds.size.y, size.z / objBounds.size.z);

			// Extents times scale is half the target size, so the pivot moves to the box centre.
			// The node's x/z is the near corner and its y is the top edge.
			generatedTransform.localPosition = localPosition + new Vector3(extents.x * scale.x, -extents.y * scale.y, extents.z * scale.z);
			generatedTransform.localRotation = Quaternion.identity;
			generatedTransform.localScale = scale;
		}
	}

	/// <summary>
	/// Returns true only when a themed prefab was instantiated. When a template comes from
	/// GetG2DTemplate instead, it returns false, and CreateHolder then shapes a thin rod.
	/// </summary>
	private bool CreatePartObject(string name, out GameObject partObject, Transform parentTransform)
	{
		bool usedDefaultObject = false;
		partObject = null;

		BayThemeEntry bayTheme = null;

		// "-1" is the no-theme sentinel. An id the AssetManager no longer resolves is reset to it,
		// and the default theme is used.
		if (m_bayThemeId != "-1")
		{
			bayTheme = AssetManager.GetInstance().GetBayTheme(m_bayThemeId);

			if (bayTheme != null)
			{
				GameObject newObj = bayTheme.GetPart(name);
				if (newObj != null)
				{
					partObject = GameObject.Instantiate(newObj);
					usedDefaultObject = true;
				}
				else
				{
					// The theme is found but lacks this part; the default theme is then not
					// consulted.
					partObject = AssetManager.GetInstance().GetG2DTemplate();
				}
			}
			else
			{
				m_bayThemeId = "-1";
			}
		}

		if (bayTheme == null)
		{
			bayTheme = AssetManager.GetInstance().GetDefaultBayTheme();
			if (bayTheme != null)
			{
				GameObject newObj = bayTheme.GetPart(name);
				if (newObj != null)
				{
					partObject = GameObject.Instantiate(newObj);
					usedDefaultObject = true;
				}
				else
				{
					partObject = AssetManager.GetInstance().GetG2DTemplate();
				}
			}
			else
			{
				partObject = AssetManager.GetInstance().GetG2DTemplate();
			}
		}

		// A null partObject is left unnamed and unparented.
		if (partObject != null)
		{
			partObject.name = name;
			partObject.transform.parent = parentTransform;
		}

		return usedDefaultObject;
	}

	/// <summary>
	/// Places a hanger and a matching axis-snap collider under the parent. Its length is size.z for
	/// front hangers and size.x for "hangerside".
	/// </summary>
	private void CreateHolder(Transform parent, Vector3 localPosition, Vector3 size, HolderType holderType, string holderName)
	{
		float depth = size.z;
		if (holderName.Equals("hangerside"))
		{
			depth = size.x;
		}

		GameObject obj;
		bool success = CreatePartObject(holderType.ToString(), out obj, parent);
		Bounds objBounds = obj.GetComponent<MeshFilter>().sharedMesh.bounds;

		Vector3 objBoundsSize = objBounds.size;

		//HangerFront or HangerSide
		Vector3 localOffset = Vector3.zero;
		Vector3 scale = Vector3.one;
		// Without a themed prefab, the template becomes a 1 cm by 1 cm rod of the hanger's length.
		// Side hangers run along x instead of z.
		if (!success)
		{
			Vector3 v = new Vector3(0.01f, 0.01f, depth);

			if (holderType == HolderType.HangerSide)
			{
				v = new Vector3(depth, 0.01f, 0.01f);
			}
			scale.x = v.x / objBoundsSize.x;
			scale.y = v.y / objBoundsSize.y;
			scale.z = v.z / objBoundsSize.z;
		}
		else if (holderType == HolderType.HangerSide)
		{
			// A themed prefab is stretched only along its length axis and keeps its own
			// cross-section.
			scale.x = depth / objBoundsSize.x;
		}
		else
		{
			scale.z = depth / objBoundsSize.z;
		}


		// Front hangers are centred in the node box and raised by 5 cm; all other holders are
		// simply centred.
		if (holderName.Equals("hangerfront"))
		{
			localOffset = new Vector3(0.5f * size.x, -0.5f * size.y + m_defaultHangerFrontVerticalOffset, 0.5f * size.z);
		}
		else
		{
			localOffset = new Vector3(0.5f * size.x, -0.5f * size.y, 0.5f * size.z);
		}

		Transform objTransform = obj.transform;
		objTransform.localPosition = localPosition + localOffset;
		objTransform.localRotation = Quaternion.identity;
		objTransform.localScale = scale;


		// The collider comes from a template stripped of its picking and snapping components and
		// registered with the holder's PickableBase.
		GameObject snapColliderObject = AssetManager.GetInstance().GetG2DTemplate();
		Transform snapColliderTransform = snapColliderObject.transform;
		GameObject.DestroyImmediate(snapColliderObject.GetComponent<Pickable>());
		GameObject.DestroyImmediate(snapColliderObject.GetComponent<Snapable>());
		snapColliderObject.name = obj.name + "_AxisSnap";

		AxisSnapCollider snapCollider = snapColliderObject.AddComponent<AxisSnapCollider>();
		snapCollider.m_axisSnapAnchorPosition = AxisSnapColliderAnchorPosition.Top;

		var pickableParent = obj.GetComponent<PickableBase>();
		if (pickableParent != null)
		{
			pickableParent.RegisterSnapColliderWithCollider(snapCollider);
		}
		else
		{
			Logger.LogError("Unable to find holder axis snap parent pickable!\n", snapColliderTransform);
		}


		snapColliderTransform.parent = parent;
		// The collider hangs half its 0.325 m height below the holder centre and spans 0.2 m
		// across by the hanger length.
		snapColliderTransform.localPosition = objTransform.localPosition + 0.5f * m_defaultHangerSnapColliderDimensions.y * Vector3.down;
		snapColliderTransform.localScale = new Vector3(m_defaultHangerSnapColliderDimensions.x, m_defaultHangerSnapColliderDimensions.y, depth);
		snapColliderTransform.localRotation = Quaternion.identity;

		// The collider's length is on its z scale, so side hangers turn it 90° to run along x like
		// the hanger.
		if (holderType == HolderType.HangerSide)
		{
			snapColliderTransform.localRotation = Quaternion.Euler(0, 90f, 0f);
		}
	}
		
	/// <summary>
	/// Always stores a fresh G2dItemModel copy. A base model is accepted with a warning, and Model
	/// points to the copy.
	/// </summary>
	public override void CloneModel(ItemModel referenceModel)
	{
		if (referenceModel is G2dItemModel)
		{
			m_g2dItemModel = new G2dItemModel(referenceModel as G2dItemModel);
		}
		else
		{
			Logger.LogWarning("Cloning model whose type is not G2dItemModel\n", null);
			m_g2dItemModel = new G2dItemModel(referenceModel);
		}
		Model = m_g2dItemModel;
	}

	/// <summary>
	/// Part names, lower-case and semicolon-delimited, that GenerateGuideline2dPart never builds.
	/// </summary>
	static string m_hideList = ";shelfzone;shelfbackground;zone;cloth;cosmetic;niche;canvas;mannequin;mannequinwoman;visual;accessory;tester;cosmetictester;textileaccessory;product;tobacco;shoes;bottle;factice;";

	/// <summary>
	/// Ordinal of the last bay met during generation; it starts at -1 so the first bay is 0.
	/// </summary>
	int m_currentBayDocumentIndex = -1;

	string m_bayThemeId = "-1";

	Vector3 m_baysLocalCenter = Vector3.zero;

	/// <summary>
	/// Hanger snap collider width (x) and height (y) in metres.
	/// </summary>
	static Vector2 m_defaultHangerSnapColliderDimensions = new Vector2(0.2f, 0.325f);
	static float m_defaultHangerFrontVerticalOffset = 0.05f;

	private G2dItemModel m_g2dItemModel;
	private Action<G2dItem> _onG2dLoadedCallback;

	private enum HolderType
	{
		Default = 0,
		HangerFront = 1,
		HangerSide = 2,
	}

	/// <summary>
	/// The document is released only when no ScreenshoterManager exists and both model ids are set.
	/// </summary>
	public override void DestroyAssetTransformGameobject(bool immediate = false)
	{
		base.DestroyAssetTransformGameobject(immediate);

		if (ScreenshoterManager.GetInstance() == null &&
			m_g2dItemModel != null &&
			String.IsNullOrEmpty(m_g2dItemModel.ExternalId) == false &&
			String.IsNullOrEmpty(m_g2dItemModel.Index) == false)
		{
			SceneManager.GetInstance().ReleaseGuideline2dDocument(m_g2dItemModel.ExternalId, m_g2dItemModel.Index);
		}
	}

	#region G2D breaking into bays
	/// <summary>
	/// Guideline document used to build and split bays, set by CreateVisualRepresentation or
	/// OnPostClone.
	/// </summary>
	XmlNode m_xmlDocument = null;

	/// <summary>
	/// Number of bays found by the scan. A value of 1 also marks an item already limited to one
	/// bay.
	/// </summary>
	int m_baysCount;

	/// <summary>
	/// Bay items created by BreakBays still waiting to report loaded; it reaching zero completes
	/// this item's load.
	/// </summary>
	int _g2dBayItemsToLoad;

	/// <summary>
	/// Creates one single-bay G2dItem per bay node, in document order, as siblings of this item.
	/// They are positioned where that bay sat, then this item is marked deleted.
	/// </summary>
	private void BreakBays()
	{
		_g2dBayItemsToLoad = 0;

		XmlNode childrenNode = XmlDocument.GetXmlNode("children");

		Vector3 localCenter = BaysLocalCenter;
		Logger.Log("Break bays of g2d item : " + m_id + "\n", this);

		//We only want to create bays from their document
		foreach (XmlNode node in childrenNode.ChildNodes)
		{
			if (node.Name.ToLower().Equals("bay") == true)
			{
				++_g2dBayItemsToLoad;
				// Each new bay item adds to the scene's pending-load count.
				SceneManager.GetInstance().NodesToLoadCount++;
				Logger.Log("Create g2d from document : " + m_g2dItemModel.ExternalId + "  count : " + _g2dBayItemsToLoad + "\n", null);
				G2dItem newNode = new GameObject("dummy").AddComponent<G2dItem>();
				G2dItemModel newModel = new G2dItemModel(m_g2dItemModel);
				// Bay ordinal matching GenerateGuideline2dPart's counter; the first bay gets 0.
				newModel.BayIndex = _g2dBayItemsToLoad - 1;
				newNode.Init(-1, newModel);
				newNode.Parent = Parent;

				Vector3 nodeLocalPosition = ParseNodePosition(node);
				Vector3 nodeSize = ParseNodeSize(node);

				// The bay's x/z centre relative to the mean centre, at floor level, mapped through
				// this item's transform, so each split bay lands where it was drawn.
				newNode.Transform.position = Transform.TransformPoint(new Vector3(nodeLocalPosition.x + nodeSize.x * 0.5f - localCenter.x, 0f, nodeLocalPosition.z + nodeSize.z * 0.5f - localCenter.z));
				newNode.Transform.rotation = Transform.rotation;

				newNode.AddOnG2dLoadedCallback(OnG2dFromBayLoaded);
			}
		}
		IsDeleted = true;
	}

	/// <summary>
	/// Runs once per split bay. It reparents this item's children whose positions fall inside that
	/// bay's asset bounds. After the last bay, it finishes this item's own load.
	/// </summary>
	private void OnG2dFromBayLoaded(G2dItem g2dNode)
	{
		g2dNode.AssetTransform = g2dNode.AssetTransform; //The children don't get positioned if the assetTransform is initialized afterwards

		if (g2dNode.AssetTransform != null)
		{
			Bounds shelfZoneBounds = g2dNode.AssetTransform.GetHierarchicalBounds();
			// The bounds centre is moved into the asset's local space so child positions can be
			// tested in the same space.
			shelfZoneBounds.center = g2dNode.AssetTransform.InverseTransformPoint(shelfZoneBounds.center);
			// A 5 cm margin in depth catches children that sit just in front of or behind the bay.
			shelfZoneBounds.extents = new Vector3(shelfZoneBounds.extents.x, shelfZoneBounds.extents.y, shelfZoneBounds.extents.z + 0.05f);

			List<Node> childrenCopy = ChildrenCopy;
			for(int i = 0; i < childrenCopy.Count; ++i)
			{
				Node currentChild = childrenCopy[i];

				if (shelfZoneBounds.Contains(g2dNode.AssetTransform.InverseTransformPoint(currentChild.Transform.position)))
				{
					currentChild.Parent = g2dNode;
				}
			}
		}
		// Only the final bay to report triggers OnLoaded(true). Because IsDeleted is now set, that
		// call runs the normal loaded path instead of splitting again.
		--_g2dBayItemsToLoad;

		if (_g2dBayItemsToLoad == 0)
		{
			OnLoaded(true);
		}
	}
	#endregion
}
