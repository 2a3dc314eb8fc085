/*
 * Builds 3D scene items from 2D catalog layout data (CatalogItem2D and Visual2D) and places them
 * under a parent item. Each item starts as a placeholder whose load callback completes a task.
 * Once loaded, the item is turned by its image rotation, positioned from an origin plus its 2D
 * position, and given an optional note and star marker. Its children (glorified items, stacked
 * items and copies behind the facing) are then built recursively. Sibling items load concurrently
 * through Task.WhenAll, and results are flattened in input order. Shelf import lays out testers
 * first, because the depth they reach decides where the product zone begins and how deep it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using UnityEngine;

public static class CatalogItem2DImporter
{
	/// <summary>
	/// Result of building one or more testers and everything stacked on them. It holds all created
	/// items plus the depth, measured from the tester zone front, that the deepest of them reaches;
	/// the defaults (empty list, depth 0) stand for no testers at all.
	/// </summary>
	private class TestersWithDepth
	{
		public List<Item> Items = new List<Item>();
		public float Depth;
	}

	/// <summary>
	/// Pairs a visual with its overlap level from GetVisualsWithOffset; CreateVisualItem uses that
	/// level to push overlapping visuals apart in depth.
	/// </summary>
	private struct OffsetVisual2D
	{
		public Visual2D Visual { get; private set; }
		public int OffsetLevel { get; private set; }

		public OffsetVisual2D(Visual2D visual, int offsetLevel)
		{
			Visual = visual;
			OffsetLevel = offsetLevel;
		}
	}

	/// <summary>
	/// Testers must be awaited before products, because the product zone's origin and depth are
	/// derived from the testers' measured depth.
	/// </summary>
	public static async Task<List<Item>> ImportOnShelf
	(
		ItemProvenance itemProvenance,
		Item parent,
		Vector3 shelfSize,
		CatalogItem2D[] testers,
		CatalogItem2D[] products2D,
		Vector3 startWorldPosition,
		Quaternion startWorldRotation
	)
	{
		// In shelf-local coordinates with the shelf centred on its origin, this is the left edge,
		// top surface and front edge of the shelf.
		var testerZoneOrigin2D = new Vector3
		(
			-shelfSize.x * 0.5f,
			shelfSize.y,
			-shelfSize.z * 0.5f
		);

		var testersWithDepth = await CreateShelfTesters
		(
			itemProvenance,
			testers,
			parent,
			testerZoneOrigin2D,
			startWorldPosition,
			startWorldRotation
		);
		var testerStacksDepth = testersWithDepth.Depth;

		// Example: shelf depth 0.6 and tester depth 0.2 give a product origin z of -0.3 + 0.2 =
		// -0.1 and a product zone depth of 0.4.
		var productZoneDepth = shelfSize.z - testerStacksDepth;

		var productsOrigin2D = testerZoneOrigin2D;
		productsOrigin2D.z += testerStacksDepth;

		var products = await CreateShelfProducts
		(
			itemProvenance,
			products2D,
			parent,
			productsOrigin2D,
			startWorldPosition,
			startWorldRotation,
			productZoneDepth
		);

		// Testers and their children come first in the returned list, followed by products and
		// their children.
		return testersWithDepth.Items.Concat(products).ToList();
	}

	/// <summary>
	/// Creates a GameObject with a DummyLibItem under the parent and returns a task that completes
	/// through the item's load callback. The task faults when the load info or its loadedItem is
	/// null; callers use loadedItem from the result. TrySet calls keep a second callback from
	/// throwing on an already completed task.
	/// </summary>
	private static Task<ItemLoadInfo> CreateDummy(Item parent, string externalId, ItemProvenance itemProvenance)
	{
		var go = new GameObject("dummy");
		go.transform.SetParent(parent.transform, false);
		var dummyLibItem = go.AddComponent<DummyLibItem>();
		var model = new DummyLibItemModel { ExternalId = externalId, Provenance = itemProvenance };
		dummyLibItem.Init(-1, model);
		dummyLibItem.Parent = parent;

		var taskCompletion = new TaskCompletionSource<ItemLoadInfo>();
		dummyLibItem.AddOnLoadedCallback((itemLoadInfo) =>
		{
			if (itemLoadInfo == null || itemLoadInfo.loadedItem == null)
			{
				taskCompletion.TrySetException(new Exception("Unable to load item: " + externalId));
				return;
			}

			taskCompletion.TrySetResult(itemLoadInfo);
		});

		return taskCompletion.Task;
	}

	/// <summary>
	/// Only exact values 0, 90, 180 and 270 are recognised; any other value, such as 45, -90 or
	/// 360, falls back to Up.
	/// </summary>
	private static UpAxisMapping ImageRotationToUpAxisMapping(double imageRotation)
	{
		switch (imageRotation)
		{
			case 0:
				return UpAxisMapping.Up;
			case 90:
				return UpAxisMapping.Left;
			case 180:
				return UpAxisMapping.BottomFacingForward;
			case 270:
				return UpAxisMapping.Right;
			default:
				return UpAxisMapping.Up;
		}
	}

	/// <summary>
	/// A stock of -1 fills the available depth: with available 0.4 and item depth 0.15, the result
	/// is floor(2.67) - 1 = 1 copy behind the facing. Otherwise the result is stock - 1. A result
	/// of -1 (stock 0, or an item deeper than the space) makes the behind-facing loops create
	/// nothing.
	/// </summary>
	private static int ComputeNumberOfItemsBehindFacing(Item product, float availableDepth)
	{
		ICatalogItem catalogItem = product.Model.LibEntry.CatalogItem;
		if (catalogItem.Stock == -1)
		{
			float productDepth = product.VisualRepresentation.CurrentVariant.Size.z;
			return Mathf.FloorToInt(availableDepth / productDepth) - 1;
		}
		else
		{
			return catalogItem.Stock - 1;
		}
	}

	/// <summary>
	/// Testers load concurrently. The result depth is the largest depth among them, since the
	/// product zone has to start behind the deepest tester stack.
	/// </summary>
	private static async Task<TestersWithDepth> CreateShelfTesters
	(
		ItemProvenance itemProvenance,
		CatalogItem2D[] testers,
		Item parent,
		Vector3 startWorldPositionOffset,
		Vector3 startWorldPosition,
		Quaternion startWorldRotation
	)
	{
		if (testers == null || testers.Length == 0)
		{
			return new TestersWithDepth();
		}

		var taskList = new List<Task<TestersWithDepth>>();

		foreach (var tester in testers)
		{
			taskList.Add(CreateTesterWithChildren(itemProvenance, tester, parent, startWorldPositionOffset, startWorldPosition, startWorldRotation));
		}

		var testerItems = new List<Item>();
		float testerStacksDepth = 0;

		foreach (var testerWithDepth in await Task.WhenAll(taskList))
		{
			testerItems.AddRange(testerWithDepth.Items);

			float testerDepth = testerWithDepth.Depth;
			if (testerDepth > testerStacksDepth)
			{
				testerStacksDepth = testerDepth;
			}
		}

		return new TestersWithDepth
		{
			Items = testerItems,
			Depth = testerStacksDepth
		};
	}

	/// <summary>
	/// Places the tester in world space: its pose is set to the start pose first, so
	/// TransformDirection interprets the summed local offset in the start rotation. Stacked testers
	/// recurse with this tester as parent and its world pose as the start.
	/// </summary>
	private static async Task<TestersWithDepth> CreateTesterWithChildren
	(
		ItemProvenance itemProvenance,
		CatalogItem2D tester2D,
		Item parent,
		Vector3 startWorldPositionOffset,
		Vector3 startWorldPosition,
		Quaternion startWorldRotation
	)
	{
		var tester3D = (await CreateDummy(parent, tester2D.Id, itemProvenance)).loadedItem;

		// Added to avoid bad image rotation in export
		double imageRotation = tester2D.ImageRotation;
		tester3D.SetUpAxis(ImageRotationToUpAxisMapping(imageRotation), false, true);

		Vector3 size = tester3D.VisualRepresentation.CurrentVariant.Size;
		// At 90 or 270 degrees the footprint's width and height swap; for example, size (0.2, 0.3,
		// 0.1) at 90 gives width 0.3 and height 0.2.
		float width = (imageRotation % 180 == 0)
			? size.x 
			: size.y;
		float height = (imageRotation % 180 == 0)
			? size.y 
			: size.x;
		
		// Shifting by half the width and half the depth makes PositionInMeters locate the item's
		// left front corner instead of its origin; y stays at the item's base.
		var sizeOffset = new Vector3(width * 0.5f, 0, size.z * 0.5f);
		tester3D.transform.SetPositionAndRotation(startWorldPosition, startWorldRotation);
		tester3D.transform.position += tester3D.transform.TransformDirection
		(
			startWorldPositionOffset +
			tester2D.PositionInMeters +
			sizeOffset
		);
		tester3D.UpdateBounds();

		if (!string.IsNullOrEmpty(tester2D.Comment))
		{
			// Anchors the note at the top centre of the item's footprint.
			var noteOffset = new Vector3(width * 0.5f, height, 0);
			Note2DImporter.Import(tester3D, noteOffset, tester2D.Comment);
		}

		if (tester2D.MarkedAsNew)
		{
			HUDStarItemIconsController.Instance.StarifyNode(tester3D);
		}

		var testers = new List<Item> { tester3D };

		if (tester2D.IsGlorifier)
		{
			// The item's origin sits at its horizontal centre, so minus half the width is its left
			// edge; glorified items are placed relative to that edge.
			var glorifierOrigin2D = new Vector3
			(
				-width * 0.5f,
				0,
				0
			);

			var glorifiedItems = await CreateGlorifiedItems
			(
				itemProvenance,
				tester2D.GlorifiedItems,
				tester3D,
				glorifierOrigin2D,
				false
			);

			testers.AddRange(glorifiedItems);
		}

		// Depth reached from the zone front is the item's own depth plus its z offset; for
		// example, 0.1 + 0.05 = 0.15.
		float testerDepth = size.z + tester2D.PositionInMeters.z;
		if (tester2D.Stack != null && tester2D.Stack.Length > 0)
		{
			// Left edge, top and front face of this tester in its local frame; stacked testers
			// rest on top of it.
			var stackOrigin3D = new Vector3
			(
				-width * 0.5f,
				height,
				-size.z * 0.5f
			);

			var taskList = new List<Task<TestersWithDepth>>();
			foreach (var tester in tester2D.Stack)
			{
				// This is only logged and the stacked tester is still built; the stack depth below
				// assumes a zero z offset.
				if (tester.PositionInMeters.z > 0)
				{
					Logger.LogCritical("Stacked Items should not have a depth offset so that the calculation of the depth of the entire stack is correct");
				}

				taskList.Add(CreateTesterWithChildren
				(
					itemProvenance,
					tester,
					tester3D,
					stackOrigin3D,
					tester3D.transform.position,
					tester3D.transform.rotation
				));
			}

			float maxTesterDepth = 0f;
			foreach (var testerWithDepth in await Task.WhenAll(taskList))
			{
				testers.AddRange(testerWithDepth.Items);

				maxTesterDepth = Mathf.Max(maxTesterDepth, testerWithDepth.Depth);
			}

			// Child depths are measured from this tester's front, so adding its own z offset
			// converts them to the zone front. For example, 0.12 + 0.05 = 0.17, which beats the
			// tester's own 0.15.
			var stackDepth = maxTesterDepth + tester2D.PositionInMeters.z;
			testerDepth = Mathf.Max(testerDepth, stackDepth);
		}

		return new TestersWithDepth
		{
			Items = testers,
			Depth = testerDepth
		};
	}

	/// <summary>
	/// Each product receives the whole product zone depth as its available depth for copies behind
	/// the facing.
	/// </summary>
	private static async Task<List<Item>> CreateShelfProducts
	(
		ItemProvenance itemProvenance,
		CatalogItem2D[] products2D,
		Item shelf3D,
		Vector3 startWorldPositionOffset,
		Vector3 startWorldPosition,
		Quaternion startWorldRotation,
		float productZoneDepth
	)
	{
		if (products2D == null || products2D.Length == 0)
		{
			return new List<Item>();
		}

		var taskList = new List<Task<List<Item>>>();

		foreach (var product in products2D)
		{
			taskList.Add(CreateProductWithChildren(itemProvenance, product, shelf3D, startWorldPositionOffset, startWorldPosition, startWorldRotation, productZoneDepth));
		}

		var products = new List<Item>();
		foreach (var productsFromTask in await Task.WhenAll(taskList))
		{
			products.AddRange(productsFromTask);
		}

		return products;
	}

	/// <summary>
	/// Placed the same way as testers. A non-glorifier product also fills the depth behind it with
	/// copies, and stacked products recurse with an available depth equal to the row under them.
	/// </summary>
	private static async Task<List<Item>> CreateProductWithChildren
	(
		ItemProvenance itemProvenance,
		CatalogItem2D product2D,
		Item parent,
		Vector3 startWorldPositionOffset,
		Vector3 startWorldPosition,
		Quaternion startWorldRotation,
		float availableDepth
	)
	{
		var product3D = (await CreateDummy(parent, product2D.Id, itemProvenance)).loadedItem;

		// Added to avoid bad image rotation in export
		double imageRotation = product2D.ImageRotation;
		product3D.SetUpAxis(ImageRotationToUpAxisMapping(imageRotation), false, true);

		Vector3 size = product3D.VisualRepresentation.CurrentVariant.Size;
		float width = (imageRotation % 180 == 0)
			? size.x
			: size.y;
		float height = (imageRotation % 180 == 0)
			? size.y
			: size.x;

		var sizeOffset = new Vector3(width * 0.5f, 0, size.z * 0.5f);
		product3D.transform.SetPositionAndRotation(startWorldPosition, startWorldRotation);
		product3D.transform.position += product3D.transform.TransformDirection
		(
			startWorldPositionOffset +
			product2D.PositionInMeters +
			sizeOffset
		);
		product3D.UpdateBounds();

		if (!string.IsNullOrEmpty(product2D.Comment))
		{
			var noteOffset = new Vector3(width * 0.5f, height, 0);
			Note2DImporter.Import(product3D, noteOffset, product2D.Comment);
		}

		if (product2D.MarkedAsNew)
		{
			HUDStarItemIconsController.Instance.StarifyNode(product3D);
		}

		int numberOfItemsBehindFacing = ComputeNumberOfItemsBehindFacing(product3D, availableDepth);
		// Depth of this product's full row: 2 copies plus the facing at depth 0.15 gives 0.45. A
		// count of -1 gives 0.
		float availableStackDepth = (numberOfItemsBehindFacing + 1) * size.z;

		var products = new List<Item> { product3D };

		// Glorifiers carry their glorified items instead of copies behind the facing.
		if (product2D.IsGlorifier)
		{
			var glorifierOrigin2D = new Vector3
			(
				-width * 0.5f,
				0,
				0
			);

			var glorifiedItems = await CreateGlorifiedItems
			(
				itemProvenance,
				product2D.GlorifiedItems,
				product3D,
				glorifierOrigin2D,
				false
			);

			products.AddRange(glorifiedItems);
		}
		else
		{
			var productsBehindFacing = await CreateProductsBehindFacing(itemProvenance, product2D, product3D, numberOfItemsBehindFacing);
			products.AddRange(productsBehindFacing);
		}

		if (product2D.Stack != null && product2D.Stack.Length > 0)
		{
			var stackOrigin3D = new Vector3
			(
				-width * 0.5f,
				height,
				-size.z * 0.5f
			);

			var taskList = new List<Task<List<Item>>>();
			foreach (var product in product2D.Stack)
			{
				// Stacked products only fill as deep as the row they rest on.
				taskList.Add(CreateProductWithChildren
				(
					itemProvenance,
					product,
					product3D,
					stackOrigin3D,
					product3D.transform.position,
					product3D.transform.rotation,
					availableStackDepth
				));
			}

			foreach (var productsFromStack in await Task.WhenAll(taskList))
			{
				products.AddRange(productsFromStack);
			}
		}

		return products;
	}

	/// <summary>
	/// Copies go at local z = depth × (i + 1) under the facing product; for example, depth 0.15 and
	/// count 2 put them at 0.15 and 0.30. A count of zero or less yields an empty list.
	/// </summary>
	private static async Task<List<Item>> CreateProductsBehindFacing
	(
		ItemProvenance itemProvenance,
		CatalogItem2D product2D,
		Item facingProduct3D,
		int numberOfItemsBehindFacing
	)
	{
		var productDepth = facingProduct3D.VisualRepresentation.CurrentVariant.Size.z;
		var productTaskList = new List<Task<Item>>();

		for (int i = 0; i < numberOfItemsBehindFacing; ++i)
		{
			var positionInStack = (i + 1) * productDepth;
			var position = positionInStack * Vector3.forward;
			productTaskList.Add(CreateProductBehindFacing(itemProvenance, product2D, facingProduct3D, position));
		}

		var allFromTasks = await Task.WhenAll(productTaskList);
		return allFromTasks.ToList();
	}

	/// <summary>
	/// The copy is parented to the facing product and placed by local position, so it follows the
	/// facing's pose. It gets no note or star.
	/// </summary>
	private static async Task<Item> CreateProductBehindFacing
	(
		ItemProvenance itemProvenance,
		CatalogItem2D product2D,
		Item parent,
		Vector3 position
	)
	{
		var product3D = (await CreateDummy(parent, product2D.Id, itemProvenance)).loadedItem;

		// Added to avoid bad image rotation in export
		product3D.SetUpAxis(ImageRotationToUpAxisMapping(product2D.ImageRotation), false, true);

		product3D.transform.localPosition = position;
		product3D.UpdateBounds();

		return product3D;
	}

	/// <summary>
	/// Builds each glorified item concurrently; null or empty input yields an empty list.
	/// areStacked is passed through unchanged.
	/// </summary>
	private static async Task<List<Item>> CreateGlorifiedItems
	(
		ItemProvenance itemProvenance,
		CatalogItem2D[] glorifiedItems2D,
		Item product3D,
		Vector3 glorifierOrigin3D,
		bool areStacked
	)
	{
		if (glorifiedItems2D == null || glorifiedItems2D.Length == 0)
		{
			return new List<Item>();
		}

		var taskList = new List<Task<List<Item>>>();
		var glorifiedItems = new List<Item>();

		foreach (var glorifiedItem2D in glorifiedItems2D)
		{
			taskList.Add(CreateGlorifiedItemWithChildren(itemProvenance, glorifiedItem2D, product3D, glorifierOrigin3D, areStacked));
		}

		foreach (var childrenItems in await Task.WhenAll(taskList))
		{
			glorifiedItems.AddRange(childrenItems);
		}

		return glorifiedItems;
	}

	/// <summary>
	/// Positions by local position relative to the glorifier rather than from a world start pose.
	/// Items placed directly on a glorifier lose their depth offsets, while items in a stack keep
	/// theirs.
	/// </summary>
	private static async Task<List<Item>> CreateGlorifiedItemWithChildren
	(
		ItemProvenance itemProvenance,
		CatalogItem2D glorifiedItem2D,
		Item glorifier3D,
		Vector3 origin,
		bool isStacked
	)
	{
		var glorifiedItem3D = (await CreateDummy(glorifier3D, glorifiedItem2D.Id, itemProvenance)).loadedItem;

		// Added to avoid bad image rotation in export
		double imageRotation = glorifiedItem2D.ImageRotation;
		glorifiedItem3D.SetUpAxis(ImageRotationToUpAxisMapping(imageRotation), false, true);

		Vector3 size = glorifiedItem3D.VisualRepresentation.CurrentVariant.Size;
		float width = (imageRotation % 180 == 0)
			? size.x 
			: size.y;
		float height = (imageRotation % 180 == 0)
			? size.y 
			: size.x;

		var sizeOffset = new Vector3(width * 0.5f, 0, size.z * 0.5f);
		var positionInMeters = glorifiedItem2D.PositionInMeters;
		// Non-stacked glorified items sit at the origin's z, so both the 2D z offset and the
		// half-depth shift are cleared.
		if (!isStacked)
		{
			sizeOffset.z = 0;
			positionInMeters.z = 0;
		}
		glorifiedItem3D.transform.localPosition = origin + positionInMeters + sizeOffset;
		glorifiedItem3D.UpdateBounds();

		if (!string.IsNullOrEmpty(glorifiedItem2D.Comment))
		{
			var noteOffset = new Vector3(width * 0.5f, height, 0);
			Note2DImporter.Import(glorifiedItem3D, noteOffset, glorifiedItem2D.Comment);
		}

		if (glorifiedItem2D.MarkedAsNew)
		{
			HUDStarItemIconsController.Instance.StarifyNode(glorifiedItem3D);
		}

		var glorifiedItems = new List<Item> { glorifiedItem3D };

		// Nested glorified items are again placed unstacked, while items in this item's stack
		// recurse with isStacked true.
		if (glorifiedItem2D.IsGlorifier)
		{
			var glorifierOrigin3D = new Vector3
			(
				-width * 0.5f,
				0,
				0
			);

			glorifiedItems.AddRange(await CreateGlorifiedItems
			(
				itemProvenance,
				glorifiedItem2D.GlorifiedItems,
				glorifiedItem3D,
				glorifierOrigin3D,
				false
			));
		}

		if (glorifiedItem2D.Stack != null && glorifiedItem2D.Stack.Length > 0)
		{
			var stackOrigin3D = new Vector3
			(
				-width * 0.5f,
				height,
				-size.z * 0.5f
			);

			var taskList = new List<Task<List<Item>>>();
			foreach (var glorifiedItem in glorifiedItem2D.Stack)
			{
				taskList.Add(CreateGlorifiedItemWithChildren
				(
					itemProvenance,
					glorifiedItem,
					glorifiedItem3D,
					stackOrigin3D,
					true
				));
			}

			foreach (var glorifiedItemsFromTask in await Task.WhenAll(taskList))
			{
				glorifiedItems.AddRange(glorifiedItemsFromTask);
			}
		}

		return glorifiedItems;
	}

	/// <summary>
	/// Overlap levels are computed from the list order before any item loads. The items are then
	/// created concurrently and returned in that same order.
	/// </summary>
	public static async Task<List<Item>> ImportVisualItems
	(
		ItemProvenance itemProvenance,
		List<Visual2D> visuals,
		VisibleItem parent,
		Vector3 parentOrigin2D
	)
	{
		if (visuals == null || visuals.Count == 0)
		{
			return new List<Item>();
		}

		var taskList = new List<Task<Item>>();

		foreach (var offsetVisual2D in GetVisualsWithOffset(visuals))
		{
			taskList.Add(CreateVisualItem(itemProvenance, offsetVisual2D, parent, parentOrigin2D));
		}

		return (await Task.WhenAll(taskList)).ToList();
	}

	/// <summary>
	/// Each visual is compared with every earlier one, and its level is one more than the highest
	/// level among the earlier visuals it overlaps, or 0 if none. Example: A is 0; B overlaps A and
	/// gets 1; C overlaps A and B and gets 2; D overlaps only A and gets 1.
	/// </summary>
	private static List<OffsetVisual2D> GetVisualsWithOffset(List<Visual2D> orderedVisuals)
	{
		var visuals = new List<OffsetVisual2D>();
		foreach (var visual in orderedVisuals)
		{
			int offsetLevel = 0;
			int maxOffset = 0;

			foreach (var otherVisual in visuals)
			{
				var overlap = visual.Bounds2DInMeters.Overlaps(otherVisual.Visual.Bounds2DInMeters);
				if (overlap)
				{
					maxOffset = Math.Max(maxOffset, otherVisual.OffsetLevel);
					offsetLevel = maxOffset + 1;
				}
			}

			visuals.Add(new OffsetVisual2D(visual, offsetLevel));
		}

		return visuals;
	}

	private static async Task<Item> CreateVisualItem
	(
		ItemProvenance itemProvenance,
		OffsetVisual2D offsetVisual2D,
		VisibleItem parent,
		Vector3 parentOrigin2D
	)
	{
		var visual2D = offsetVisual2D.Visual;

		var visual3D = (await CreateDummy(parent, visual2D.Id, itemProvenance)).loadedItem;

		var sizeInMeters = visual2D.SizeInMeters;
		var sizeOffset = new Vector3
		(
			sizeInMeters.x * 0.5f,
			sizeInMeters.y * 0.5f,
			sizeInMeters.z
		);
		// Origin of 2D coordinate system is at top left corner
		// Origin of 3D model is in middle of front face
		visual3D.transform.localPosition = parentOrigin2D +
		                                   visual2D.PositionInMeters +
		                                   sizeOffset;
		// After the -90 degree turn about x, the image rotation is applied about the item's own y
		// axis.
		visual3D.transform.localRotation = Quaternion.Euler(-90, 0, 0);
		visual3D.transform.Rotate(0, (float) visual2D.ImageRotation, 0);
		// The asset scale is set to the 2D size, with x and z swapped at 90 or 270 degrees; y
		// keeps the asset's existing scale.
		float visualLocalScaleX = (visual2D.ImageRotation % 180 == 0)
			? sizeInMeters.x 
			: sizeInMeters.y;
		float visualLocalScaleZ = (visual2D.ImageRotation % 180 == 0)
			? sizeInMeters.y
			: sizeInMeters.x;
		visual3D.AssetLocalScale = new Vector3(visualLocalScaleX, visual3D.AssetLocalScale.y, visualLocalScaleZ);
		// Each level moves the visual along the parent's negative z by one asset y scale, its
		// thickness after the turn. For example, level 2 with thickness 0.01 moves it 0.02.
		visual3D.transform.localPosition -= offsetVisual2D.OffsetLevel * visual3D.AssetLocalScale.y * Vector3.forward;

		if (visual2D.MarkedAsNew)
		{
			HUDStarItemIconsController.Instance.StarifyNode(visual3D);
		}

		if (!string.IsNullOrEmpty(visual2D.Comment))
		{
			// The note height comes from the library entry's source variant size, not from the
			// scale applied above.
			float noteOffsetY = visual3D.Model.LibEntry.VisualRepresentationSource.CurrentVariant.Size.y;
			var noteOffset = new Vector3(0, noteOffsetY, 0);
			Note2DImporter.Import(visual3D, noteOffset, visual2D.Comment);
		}

		return visual3D;
	}

	/// <summary>
	/// Builds a hooked item under the hook item, placed at the origin plus the anchor offset
	/// resolved by the snap plus half its depth, then adds the copies behind it.
	/// </summary>
	public static async Task<List<Item>> ImportHookedItemWithChildren
	(
		ItemProvenance itemProvenance,
		CatalogItem2D hookedItem2D,
		BayHookItem hookItem,
		Vector3 origin,
		float availableDepth
	)
	{
		var hookedItem3D = (await CreateDummy(hookItem, hookedItem2D.Id, itemProvenance)).loadedItem;
		// Called here to resolve local bounds from axis & snap offsets
		hookedItem3D.OnDropAxisSnap(hookItem);

		// Added to avoid bad image rotation in export
		hookedItem3D.SetUpAxis(ImageRotationToUpAxisMapping(hookedItem2D.ImageRotation), false, true);

		Vector3 size = hookedItem3D.VisualRepresentation.CurrentVariant.Size;
		var offsetFromItem2D = new Vector3
		(
			0,
			0,
			size.z * 0.5f
		);
		hookedItem3D.transform.localPosition = origin + hookedItem3D.AxisSnapAnchorOffset + offsetFromItem2D;
		hookedItem3D.UpdateBounds();

		if (!string.IsNullOrEmpty(hookedItem2D.Comment))
		{
			Vector3 noteOffset;
			// Mannequins get their note at half the width and zero height; other shapes use the
			// top centre, with the 90/270 swap.
			if (hookedItem3D.VisualRepresentation.CurrentShape == ShapeType.MANNEQUIN)
			{
				noteOffset = new Vector3(size.x * 0.5f, 0, 0);
			}
			else
			{
				float width = (hookedItem2D.ImageRotation % 180 == 0)
					? size.x 
					: size.y;
				float height = (hookedItem2D.ImageRotation % 180 == 0)
					? size.y 
					: size.x;
				noteOffset = new Vector3(width * 0.5f, height, 0);
			}

			Note2DImporter.Import(hookedItem3D, noteOffset, hookedItem2D.Comment);
		}

		if (hookedItem2D.MarkedAsNew)
		{
			HUDStarItemIconsController.Instance.StarifyNode(hookedItem3D);
		}

		List<Item> hookedItems = new List<Item> { hookedItem3D };
		
		// The number of copies behind the facing is derived from availableDepth via
		// ComputeNumberOfItemsBehindFacing.
		List<Item> hookedItemsBehindFacing = await CreateHookedItemsBehindFacing
		(
			itemProvenance,
			hookedItem2D,
			hookedItem3D,
			hookItem,
			availableDepth
		);
		hookedItems.AddRange(hookedItemsBehindFacing);

		return hookedItems;
	}
	
	/// <summary>
	/// Same spacing as shelf copies: each copy sits at depth × (i + 1) along local forward under
	/// the facing item, and each one is also snapped to the hook.
	/// </summary>
	private static async Task<List<Item>> CreateHookedItemsBehindFacing
	(
		ItemProvenance itemProvenance,
		CatalogItem2D hookedItem2D,
		Item facingHookedItem3D,
		BayHookItem hookItem,
		float availableDepth
	)
	{
		float productDepth = facingHookedItem3D.VisualRepresentation.CurrentVariant.Size.z;
		int numberOfItems = ComputeNumberOfItemsBehindFacing(facingHookedItem3D, availableDepth);
		var productTaskList = new List<Task<Item>>();
		for (int i = 0; i < numberOfItems; ++i)
		{
			var positionInStack = (i + 1) * productDepth;
			var position = positionInStack * Vector3.forward;
			productTaskList.Add(CreateHookedItemBehindFacing
			(
				itemProvenance,
				hookedItem2D,
				facingHookedItem3D,
				hookItem,
				position
			));
		}

		var taskResults = await Task.WhenAll(productTaskList);
		return taskResults.ToList();
	}

	private static async Task<Item> CreateHookedItemBehindFacing
	(
		ItemProvenance itemProvenance,
		CatalogItem2D hookedItem2D,
		Item parent,
		BayHookItem hookItem,
		Vector3 position
	)
	{
		var product3D = (await CreateDummy(parent, hookedItem2D.Id, itemProvenance)).loadedItem;
		product3D.OnDropAxisSnap(hookItem);

		// Added to avoid bad image rotation in export
		product3D.SetUpAxis(ImageRotationToUpAxisMapping(hookedItem2D.ImageRotation), false, true);

		// Set after the snap and the up-axis change, so the final local position relative to the
		// facing item is the stacking offset.
		product3D.transform.localPosition = position;
		product3D.UpdateBounds();

		return product3D;
	}
}
