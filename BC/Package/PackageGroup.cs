using ACL.ES;
using ACL.Sys;
using BC.Billing.ProductCatalog;
using BC.Package.Package;
using BC.Package.PackageGroup.Command;
using BC.Package.PackageGroup.Event;
namespace BC.Package.PackageGroup
{
	using Package = BC.Package.Package.Package;

	/// <summary>What a package group offers: either a list of packages with prices or camera options with prices.</summary>
	public interface IPackageGroupInfo
	{
		LocalizableString Name { get; }
	}

	/// <summary>The price of one package within a package group.</summary>
	public record PackagePrice(AggregateID<Package> PackageID, ProductPrice Price);

	/// <summary>A group of packages offered together, each at its price, in the order the customer sees them.</summary>
	public record PackageGroupInfo(LocalizableString Name, PackagePrice[] PackagePrices) : IPackageGroupInfo;

	/// <summary>The prices of one camera: photos only, video only, both.</summary>
	public record CameraPrice(ProductPrice Photo, ProductPrice Video, ProductPrice Both)
	{
		public static CameraPrice Zero => new(ProductPrice.Zero, ProductPrice.Zero, ProductPrice.Zero);

		/// <summary>The price of filming <paramref name="photo"/> and/or <paramref name="video"/>; null if neither.</summary>
		internal ProductPrice? Get(bool photo, bool video) => photo && video ? Both : photo ? Photo : video ? Video : null;
	}

	/// <summary>The prices of the hand camera, the outside camera, and of both cameras with photo and video.</summary>
	public record CameraPriceInfo(CameraPrice HandCamera, CameraPrice OutsideCamera, ProductPrice AllInOnePrice)
	{
		/// <summary>The price of a selection of one camera's options, or of everything; no camera costs nothing.
		/// Options of both cameras that are not everything have no single price (null).</summary>
		public ProductPrice? GetPriceForCamSelection(CamProps selection)
		{
			if (selection.HasAllOptions) return AllInOnePrice;
			if (selection.HasHandCam && selection.HasOutsideCam) return null;
			if (selection.HasHandCam) return HandCamera.Get(selection.HandCamPhoto, selection.HandCamVideo);
			if (selection.HasOutsideCam) return OutsideCamera.Get(selection.OutsideCamPhoto, selection.OutsideCamVideo);
			return ProductPrice.Zero;
		}

		internal IEnumerable<ProductPrice> AllPrices =>
			new[] { HandCamera, OutsideCamera }.SelectMany(c => new[] { c.Photo, c.Video, c.Both }).Append(AllInOnePrice);
	}

	/// <summary>A package group priced by camera options: the packages whose cameras match an option are sold at its price.</summary>
	public record CameraOptionGroupInfo(LocalizableString Name, CameraPriceInfo CameraPriceInfo) : IPackageGroupInfo;

	/// <summary>A package group: the packages (or camera options) a tandem product offers, with their prices.</summary>
	public class PackageGroup : Aggregate
	{
		bool Exists;
		bool IsDisabled;
		bool IsCameraOptionGroup;

		IEnumerable<IAggregateMessage> Handle(CreatePackageGroup c)
		{
			Check(!Exists, Tr.PackageGroupExists);
			Validate(c.Info);
			yield return new PackageGroupCreated(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangePackageGroup c)
		{
			Check(Exists, Tr.PackageGroupUnknown);
			Validate(c.Info);
			Check(c.Info is CameraOptionGroupInfo == IsCameraOptionGroup, Tr.PackageGroupKindCannotChange);
			yield return new PackageGroupChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(DisablePackageGroup c)
		{
			Check(Exists, Tr.PackageGroupUnknown);
			if (!IsDisabled) yield return new PackageGroupDisabled(c.ID);
		}

		IEnumerable<IAggregateMessage> Handle(EnablePackageGroup c)
		{
			Check(Exists, Tr.PackageGroupUnknown);
			if (IsDisabled) yield return new PackageGroupEnabled(c.ID);
		}

		static void Validate(IPackageGroupInfo info)
		{
			Check(info != null && !string.IsNullOrWhiteSpace(info.Name), Tr.PackageGroupNeedsName);
			switch (info)
			{
				case PackageGroupInfo group:
					Check(group.PackagePrices is { Length: > 0 }, Tr.PackageGroupNeedsPackage);
					Check(group.PackagePrices.All(p => p.PackageID != default), Tr.PackageGroupNeedsPackage);
					Check(group.PackagePrices.Select(p => p.PackageID).Distinct().Count() == group.PackagePrices.Length, Tr.PackageGroupPackageTwice);
					CheckPrices(group.PackagePrices.Select(p => p.Price));
					break;
				case CameraOptionGroupInfo cameraGroup:
					Check(cameraGroup.CameraPriceInfo is { HandCamera: not null, OutsideCamera: not null, AllInOnePrice: not null }, Tr.PackagePriceMissing);
					CheckPrices(cameraGroup.CameraPriceInfo.AllPrices);
					break;
				default:
					throw Reject(Tr.PackageGroupUnknownKind);
			}
		}

		static void CheckPrices(IEnumerable<ProductPrice> prices)
		{
			Check(prices.All(p => p != null), Tr.PackagePriceMissing);
			Check(prices.All(p => p.NetAmount >= 0 && p.GrossAmount >= 0), Tr.PackagePriceNegative);
		}

		void On(PackageGroupCreated e) => (Exists, IsCameraOptionGroup) = (true, e.Info is CameraOptionGroupInfo);
		void On(PackageGroupDisabled e) => IsDisabled = true;
		void On(PackageGroupEnabled e) => IsDisabled = false;
	}

	public record PackageGroupEntry(AggregateID<PackageGroup> PackageGroupID, IPackageGroupInfo Info, bool IsDisabled = false)
	{
		public CameraOptionGroupInfo? CameraOptionGroupInfo => Info as CameraOptionGroupInfo;

		/// <summary>The packages with their prices; a camera option group offers each enabled package whose cameras have an option price.</summary>
		public PackageGroupInfo PackageGroupInfo => Info as PackageGroupInfo ?? new(Info.Name, CameraPackagePrices().ToArray());

		public PackagePrice? GetPriceForID(AggregateID<Package> packageID) => PackageGroupInfo.PackagePrices.FirstOrDefault(p => p.PackageID == packageID);

		IEnumerable<PackagePrice> CameraPackagePrices() =>
			from package in PackageProjection.Instance.EnabledPackages
			let price = CameraOptionGroupInfo!.CameraPriceInfo.GetPriceForCamSelection(new CamProps(package.PackageInfo))
			where price != null
			select new PackagePrice(package.PackageID, price);
	}

	public class PackageGroupProjection : EntryProjection<PackageGroupProjection, PackageGroup, PackageGroupEntry>
	{
		public IEnumerable<PackageGroupEntry> EnabledPackageGroups => Entries.Values.Where(e => !e.IsDisabled);

		/// <summary>The group the webshop offers when nothing else is set: the first enabled group that has packages.</summary>
		public PackageGroupEntry? WebshopDefault() => EnabledPackageGroups.FirstOrDefault(g => g.PackageGroupInfo.PackagePrices.Length > 0);

		/// <summary>The group the webshop offers with the product <paramref name="productID"/>: the tandem product's own group while it is enabled, else the default group.</summary>
		public PackageGroupEntry? WebshopDefault(AggregateID<Product> productID) =>
			ProductCatalogProjection.Instance[productID]?.Product is BC.Products.JumpProductInfo { PackageGroupID: var groupID } && this[groupID] is { IsDisabled: false } own
				? own
				: WebshopDefault();

		void On(PackageGroupCreated e) => Entries[e.ID] = new(e.ID, e.Info);
		void On(PackageGroupChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(PackageGroupDisabled e) => Update(e.ID, entry => entry with { IsDisabled = true });
		void On(PackageGroupEnabled e) => Update(e.ID, entry => entry with { IsDisabled = false });
	}
}

namespace BC.Package.PackageGroup.Command
{
	public record CreatePackageGroup(AggregateID<PackageGroup> ID, IPackageGroupInfo Info) : AggregateCommand<PackageGroup>(ID);
	public record ChangePackageGroup(AggregateID<PackageGroup> ID, IPackageGroupInfo Info) : AggregateCommand<PackageGroup>(ID);
	public record DisablePackageGroup(AggregateID<PackageGroup> ID) : AggregateCommand<PackageGroup>(ID);
	public record EnablePackageGroup(AggregateID<PackageGroup> ID) : AggregateCommand<PackageGroup>(ID);
}

namespace BC.Package.PackageGroup.Event
{
	public record PackageGroupCreated(AggregateID<PackageGroup> ID, IPackageGroupInfo Info) : AggregateEvent<PackageGroup>(ID);
	public record PackageGroupChanged(AggregateID<PackageGroup> ID, IPackageGroupInfo Info) : AggregateEvent<PackageGroup>(ID);
	public record PackageGroupDisabled(AggregateID<PackageGroup> ID) : AggregateEvent<PackageGroup>(ID);
	public record PackageGroupEnabled(AggregateID<PackageGroup> ID) : AggregateEvent<PackageGroup>(ID);
}
