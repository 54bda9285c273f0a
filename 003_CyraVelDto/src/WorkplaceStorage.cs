/*
 * Splits licensed workplaces into a shared pool and one pool for each of four products.
 * FillLicenses adds capacity from current corporate web-server subscriptions, and
 * FillDataByUniqConnectedUsers then recounts occupied and reserved places from connected users and
 * locked valid users. HasFreePlace answers against the state left by those calls, so they must run
 * first. A product pool that runs out spills over into the shared pool.
 */
using CyraVel.Dto.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyraVel.Dto
{
    public class WorkplaceStorage
    {
        public WorkplaceStorage()
        {
            // The shared pool has a null ProductFor, so MatchProduct on it never matches a
            // specific product.
            AllProducts = new Workplace { ProductFor = null };
            Autocad = new Workplace { ProductFor = ProductFor.AutoCAD };
            Revit = new Workplace { ProductFor = ProductFor.Revit };
            Renga = new Workplace { ProductFor = ProductFor.Renga };
            nanoCAD = new Workplace { ProductFor = ProductFor.nanoCAD };
        }

        public Workplace AllProducts { get; }
        public Workplace Autocad { get; }
        public Workplace Revit { get; }
        public Workplace Renga { get; }
        public Workplace nanoCAD { get; }

        /// <summary>
        /// Counts occupied places only; reserved places are not included.
        /// </summary>
        public int GetSumOccupiedWorkplaceCount =>
            AllProducts.OccupiedWorkplaceCount +
            Autocad.OccupiedWorkplaceCount +
            Revit.OccupiedWorkplaceCount +
            Renga.OccupiedWorkplaceCount +
            nanoCAD.OccupiedWorkplaceCount;

        public bool IsEmptyMaxPlaces()
        {
            return AllProducts.MaxWorkplaceCount == 0 &&
                   Autocad.MaxWorkplaceCount == 0 &&
                   Revit.MaxWorkplaceCount == 0 &&
                   Renga.MaxWorkplaceCount == 0 &&
                   nanoCAD.MaxWorkplaceCount == 0;
        }

        public bool HasLicenseFor(ProductFor product)
        {
            // A product counts as licensed if its own pool has capacity or if the shared pool has
            // any, so a product with no pool of its own still passes on shared capacity.
            if (Autocad.MatchProduct(product) && Autocad.MaxWorkplaceCount > 0)
                return true;
            if (Revit.MatchProduct(product) && Revit.MaxWorkplaceCount > 0)
                return true;
            if (Renga.MatchProduct(product) && Renga.MaxWorkplaceCount > 0)
                return true;
            if (nanoCAD.MatchProduct(product) && nanoCAD.MaxWorkplaceCount > 0)
                return true;
            return AllProducts.MaxWorkplaceCount > 0;
        }

        /// <summary>
        /// Capacity is added to MaxWorkplaceCount and never reset, so each call accumulates on top
        /// of the previous totals.
        /// </summary>
        public void FillLicenses(List<SubscribeLicenseInfoDto> licenses)
        {
            if (licenses == null)
                return;

            foreach (var license in licenses.Where(l => l.IsCorporate && l.IsForWebLicenseServer))
            {
                // Overwrites each matching license's Status using today's date before it is
                // checked.
                license.SetStatus();
                // NotYetStarted and HasExpired subscriptions add no capacity.
                if (license.Status == SubscribeStatus.Active || license.Status == SubscribeStatus.Expires)
                {
                    // Product names are compared case-sensitively: null or empty goes to the
                    // shared pool, and an unmatched name such as "revit" adds nothing.
                    if (string.IsNullOrEmpty(license.Product))
                        AllProducts.MaxWorkplaceCount += license.WorkplaceCount;
                    else if (license.Product == "AutoCAD")
                        Autocad.MaxWorkplaceCount += license.WorkplaceCount;
                    else if (license.Product == "Revit")
                        Revit.MaxWorkplaceCount += license.WorkplaceCount;
                    else if (license.Product == "Renga")
                        Renga.MaxWorkplaceCount += license.WorkplaceCount;
                    else if (license.Product == "nanoCAD")
                        nanoCAD.MaxWorkplaceCount += license.WorkplaceCount;
                }
            }
        }

        public void FillDataByUniqConnectedUsers(
            List<LicenseServerUniqConnectedUser> uniqConnectedUsers,
            IEnumerable<LicenseServerValidUser> validUsers)
        {
            // Counts and reservations are reset so repeated calls recount from scratch;
            // MaxWorkplaceCount is left as filled.
            foreach (var w in new[] { AllProducts, Autocad, Revit, Renga, nanoCAD })
            {
                w.OccupiedWorkplaceCount = 0;
                w.ReservedWorkplaceCount = 0;
                w.ReservedEmails.Clear();
            }

            // A locked user who is already connected is skipped below, so that user is counted as
            // occupied rather than also being reserved.
            var occupiedEmails =
                new HashSet<string>(uniqConnectedUsers?.Select(u => u.Email) ?? Enumerable.Empty<string>(),
                    StringComparer.OrdinalIgnoreCase);

            var usersByProduct = new Dictionary<ProductFor, List<string>>
            {
                { ProductFor.AutoCAD, new List<string>() },
                { ProductFor.Revit, new List<string>() },
                { ProductFor.Renga, new List<string>() },
                { ProductFor.nanoCAD, new List<string>() }
            };

            if (validUsers != null)
            {
                foreach (var user in validUsers)
                {
                    // Only users who are both valid for work and have a locked place reserve
                    // anything.
                    if (!user.IsValidForWork || !user.PlaceLocked)
                        continue;
                    if (occupiedEmails.Contains(user.Email))
                        continue;

                    if (user.CanWorkWithAll)
                    {
                        // The shared-pool reservation is added without a free-capacity check, so
                        // the reserved count can exceed the maximum; EffectiveFree then reads 0.
                        AllProducts.ReservedEmails.Add(user.Email);
                        AllProducts.ReservedWorkplaceCount++;
                    }
                    else if (usersByProduct.TryGetValue(user.ProductFor, out var list))
                    {
                        // Users whose ProductFor is not one of the four keys reserve nothing.
                        list.Add(user.Email);
                    }
                }

                // Runs after the all-product reservations, so the fallback already reflects them,
                // and AutoCAD claims shared capacity before Revit, Renga and nanoCAD.
                ReserveEmails(usersByProduct[ProductFor.AutoCAD], Autocad, AllProducts);
                ReserveEmails(usersByProduct[ProductFor.Revit], Revit, AllProducts);
                ReserveEmails(usersByProduct[ProductFor.Renga], Renga, AllProducts);
                ReserveEmails(usersByProduct[ProductFor.nanoCAD], nanoCAD, AllProducts);
            }

            if (uniqConnectedUsers != null)
            {
                foreach (var user in uniqConnectedUsers)
                {
                    var workplace = GetWorkplaceForProduct(user.ProductFor);

                    // Example: Revit max 2 with 1 reserved leaves 1 free, so the first Revit user
                    // occupies it and the next falls back to the shared pool, or is not counted if
                    // that is full too.
                    if (workplace.EffectiveFree > 0)
                        workplace.OccupiedWorkplaceCount++;
                    else if (AllProducts.EffectiveFree > 0)
                        AllProducts.OccupiedWorkplaceCount++;
                }
            }
        }

        /// <summary>
        /// Each email takes a place in main while any remain, then in fallback; an email that fits
        /// neither is not reserved.
        /// </summary>
        private static void ReserveEmails(IEnumerable<string> emails, Workplace main, Workplace fallback)
        {
            foreach (var email in emails)
            {
                if (main.EffectiveFree > 0)
                {
                    main.ReservedEmails.Add(email);
                    main.ReservedWorkplaceCount++;
                }
                else if (fallback.EffectiveFree > 0)
                {
                    fallback.ReservedEmails.Add(email);
                    fallback.ReservedWorkplaceCount++;
                }
            }
        }

        private Workplace GetWorkplaceForProduct(ProductFor product)
        {
            switch (product)
            {
                case ProductFor.AutoCAD:
                    return Autocad;
                case ProductFor.Revit:
                    return Revit;
                case ProductFor.Renga:
                    return Renga;
                case ProductFor.nanoCAD:
                    return nanoCAD;
                default:
                    // Any other product maps to the shared pool.
                    return AllProducts;
            }
        }

        public bool HasFreePlace(ProductFor product, string userEmail)
        {
            // A blank email is refused even when places are free.
            if (string.IsNullOrWhiteSpace(userEmail))
                return false;

            var workplace = GetWorkplaceForProduct(product);

            // A reserved email is admitted regardless of counts, since its place is already
            // included in ReservedWorkplaceCount.
            if (workplace.ReservedEmails.Contains(userEmail, StringComparer.OrdinalIgnoreCase) ||
                AllProducts.ReservedEmails.Contains(userEmail, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }

            return workplace.EffectiveFree > 0 || AllProducts.EffectiveFree > 0;
        }
    }
}
