/*
 * Builds filterable pick lists. FiltersForm narrows a collection by a search query, by at most one
 * toggled tab filter and by every always-on filter, then shows the matches as clickable pills in a
 * capped list. Filter<T> is a fixed predicate shown as a tab. Filter<T1, T2> keeps a value picked
 * from a dropdown and passes it to its predicate. The static members supply ready-made product
 * filters and a product catalog filter; each render reads the form's current state, and click
 * handlers change that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using ACL.UI.React;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using static ACL.MUI.DOM;
using static ACL.MUI.MarkerStyles;
using static ACL.MUI.BasicStyles;
using MainApp.Controller.ProductView.Webshop;
using BC;
using BC.Billing.ProductCatalog;
using BC.Webshop;
using BC.Products;

namespace MainApp;

using static ACL.NUI.Styles;

public class FilterHelper
{
	/// <summary>
	/// Contract that FiltersForm uses for always-on filters: a predicate, plus a view drawn given
	/// whether the filter is active.
	/// </summary>
	public interface IFilter<T>
	{
		bool Matches(T item);

		VNode Render(bool isSelected);
	}

	public class Filter<T> : Form , IFilter<T>
		where T : struct
	{
		private readonly Func<T, bool> matches;
		private readonly string title;

		public Filter(Func<T, bool> matches, string title)
		{
			this.matches = matches;
			this.title = title;
		}

		public bool Matches(T item) => matches(item);

		public virtual VNode Render(bool isSelected)
		{
			// The tab gets the Selected style only when the form passes true, that is when this
			// filter is the current one.
			return DOM.Text(title, ProductStyles.TabItem & (isSelected ? Selected : null));
		}
	}

	public class Filter<T1, T2> : Form , IFilter<T1>
		where T1 : struct
		where T2 : struct
	{
		private readonly Func<T1, T2, bool> matches;
		private readonly Func<T2, string> label;
		private readonly IEnumerable<T2> collection;
		private readonly Func<T2, VNode> renderItem;
		private readonly PopperComponent.Placement placement;

		public Filter(Func<T1, T2, bool> matches,
			Func<T2, string> label,
			IEnumerable<T2> collection, 
			Func<T2, VNode> renderItem, 
			PopperComponent.Placement placement = PopperComponent.Placement.BOTTOMSTART)
		{
			this.matches = matches;
			this.label = label;
			this.collection = collection;
			this.renderItem = renderItem;
			this.placement = placement;
			// Starts at default(T2); for ProductCatalogFilter that is the leading entry in the
			// dropdown.
			CurrentID = default;
		}

		public T2 CurrentID { get; private set; }

		/// <summary>
		/// The predicate sees whichever value was last picked in the dropdown, so results change
		/// after each selection.
		/// </summary>
		public bool Matches(T1 item) => matches(item, CurrentID);

		public virtual VNode Render(bool isSelected) => DropdownPickerComponent<T2>.Use(
			title: label(CurrentID),
			items: collection,
			renderItem: renderItem,
			select: id => CurrentID = id,
			placement: placement
		);
	}

	/// <summary>
	/// Each product filter looks up the product's catalog entry and tests the type of its product,
	/// so a null entry fails. This one is a field and so one shared instance, while the members
	/// below build a new filter on every access. FiltersForm finds the current filter with ==, so
	/// the instances in its array must stay the same across renders.
	/// </summary>
	public static Filter<AggregateID<Product>> SimpleProductFilter = new (id => Projection<ProductCatalogProjection>.Instance[id]?.Product is BaseSimpleProductInfo, Translation.SimpleProduct);
	public static Filter<AggregateID<Product>> TandemProductFilter => new (id => Projection<ProductCatalogProjection>.Instance[id]?.Product is JumpProductInfo, Translation.Tandem);
	public static Filter<AggregateID<Product>> CourseFilter => new (id => Projection<ProductCatalogProjection>.Instance[id]?.Product is TrainingJumpProduct, Translation.Course);
	public static Filter<AggregateID<Product>> AffFilter => new (id => Projection<ProductCatalogProjection>.Instance[id]?.Product is AffJumpProduct, Tr.AffJump);
	public static Filter<AggregateID<Product>> SpecialtyJumpFilter => new (id => Projection<ProductCatalogProjection>.Instance[id]?.Product is SpecialtyJumpProduct, Tr.SpecialtyJump);
	public static Filter<AggregateID<Product>> SportJumpFilter => new (id => Projection<ProductCatalogProjection>.Instance[id]?.Product is SportJumpProduct, Tr.SportJump);
	public static Filter<AggregateID<Product>> TandemInstructorTrainingFilter => new (id => Projection<ProductCatalogProjection>.Instance[id]?.Product is TandemInstructorTrainingJumpProduct, Tr.TandemInstructorTrainingJump);
	public static Filter<
		AggregateID<Product>,
		AggregateID<ProductCatalog>
	> ProductCatalogFilter
		= new (
			(productID, 
			catalogID) =>
			{
				// A null catalog lookup falls back to an empty product list.
				IEnumerable<AggregateID<Product>>
					productIdsOfCatalog = Projection<ProductCatalogProjection>.Instance[catalogID]?.Products.Values.Select(entry => entry.ProductID) ?? Enumerable.Empty<AggregateID<Product>>();

				// An empty list lets every product through, so a catalog that yields no products
				// filters nothing. Otherwise the product must be listed in the chosen catalog.
				return !productIdsOfCatalog.Any() || productIdsOfCatalog.Contains(productID);
			},
			id => Projection<ProductCatalogProjection>.Instance[id]?.Info.Name ?? Tr.ProductCatalog,
			Enumerable.Prepend(Projection<ProductCatalogProjection>.Instance
				.Where(entry => !entry.IsDisabled)
				.OrderBy(c => c.Info.Name)
				.Select(entry => entry.ProductCatalogID), default(AggregateID<ProductCatalog>)),
			id => Text(Projection<ProductCatalogProjection>.Instance[id]?.Info.Name ?? BC.Webshop.Translation.None)
		);

	public class FiltersForm<T1> : Form
		where T1 : struct
	{
		private readonly IEnumerable<T1> collection;
		private readonly IEnumerable<T1> except;
		private readonly Func<T1, string> getTitle;
		private readonly Action<T1> select;
		private readonly Func<T1, IEnumerable<string>> getPropertyStrings;
		private readonly Filter<T1>[] normalFilters;
		private readonly IFilter<T1>[] alwaysOnFilter;
		/// <summary>
		/// Both the initial number of items shown and the amount that Show more adds or Show less
		/// removes.
		/// </summary>
		private readonly int showMoreStepSize;

		public FiltersForm(IEnumerable<T1> collection,
			IEnumerable<T1> except,
			Func<T1, string> getTitle,
			Action<T1> select,
			Func<T1, IEnumerable<string>> getPropertyStrings,
			Filter<T1>[] normalFilters,
			IFilter<T1>[] alwaysOnFilter,
			int showMoreStepSize = 50)
		{
			this.collection = collection;
			this.except = except;
			this.getTitle = getTitle;
			this.getPropertyStrings = getPropertyStrings;
			this.select = select;
			this.normalFilters = normalFilters;
			this.alwaysOnFilter = alwaysOnFilter;
			this.showMoreStepSize = showMoreStepSize;

            Search = SearchQuery.Empty;
			ShowCount = this.showMoreStepSize;
		}
		
		SearchQuery Search { get; set; }
		/// <summary>
		/// Null means no tab filter is active.
		/// </summary>
		Filter<T1> CurrentFilter { get; set; }
		int ShowCount { get; set; }

		public VNode Render()
		{
			var filterRowStyle = FlexWrap & ML2;
			var pillStyle = RoundedLg & PX4 & PY2;
			// Drops excluded items, then keeps those matching the search over their property
			// strings, the toggled filter if there is one and every always-on filter. A null
			// filter or null filter array lets everything pass, and ShowCount caps the result.
			var all = collection.Except(except)
                    .Where(t => Search.Matches(t, getPropertyStrings) &&
		                        (CurrentFilter?.Matches(t) ?? true) &&
		                        (alwaysOnFilter?.All(f => f.Matches(t)) ?? true))
		                    .ToArray(ShowCount, out bool hasMore);
			
			// Clicking the active tab clears it and clicking another tab replaces it. Show more
			// adds a step when the capped query reports more items. Show less appears once more
			// than one step is listed: with step 50 and ShowCount 100 showing 80 items, it sets
			// ShowCount back to 50.
			return DOM.ScrollContainer(header: Row(ItemsBaseline & filterRowStyle & GapY2 & MB2,
				SearchInput(Tr.Search, Search.Query, s => Search = s, MB4),
				Fragment(alwaysOnFilter?.Select(f => f.Render(true))),
				Fragment(normalFilters.Select(filter =>
					filter.Render(CurrentFilter == filter).WithOnClick(() => CurrentFilter = CurrentFilter != filter ? filter : null))
                )), content: Row(filterRowStyle & ItemsBaseline & GapX3 & GapY2, Fragment(all.Select(t => Text(getTitle(t),
			                CardHover & CursorPointer & pillStyle & BgSky300,
			                () => select(t)))),
		        (
			        hasMore ? Button(Tr.ShowMore, onClick: () => ShowCount += showMoreStepSize) : null
		        ),
		        all.Length > showMoreStepSize ? Button(Tr.ShowLess, onClick: () => ShowCount -= showMoreStepSize) : null
	        )
        );
		}
	}
}
