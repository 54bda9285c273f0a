/*
 * Checks how a subscription's status follows from its start and end dates, and how
 * WorkplaceStorage counts corporate seats per product.
 */
namespace LanleTro.Tests.CyraVelDto
{
    using System;
    using System.Collections.Generic;
    using CyraVel.Dto;
    using CyraVel.Dto.Enums;
    using Xunit;

    public class SubscriptionTests
    {
        [Theory]
        [InlineData("2026-12-07", SubscribeStatus.Expires)]
        [InlineData("2026-12-06", SubscribeStatus.Active)]
        [InlineData("2026-12-20", SubscribeStatus.HasExpired)]
        [InlineData("2026-11-30", SubscribeStatus.NotYetStarted)]
        public void StatusFollowsStartAndExclusiveEnd(string today, SubscribeStatus expected)
        {
            // The end date is exclusive: on that day the licence has already expired, and the day
            // before the start is not yet started. The days 13 and 14 before the end fall on
            // either side of the Expires threshold. Every time is 23:00, so the results also hold
            // late in the day.
            var license = new SubscribeLicenseInfoDto { StartDate = new DateTime(2026, 12, 1), EndDate = new DateTime(2026, 12, 20) };
            Assert.Equal(expected, SubscribeLicenseInfoDto.GetSubscribeStatus(license, DateTime.Parse(today).AddHours(23)));
        }

        [Fact]
        public void OnlyLiveCorporateServerLicensesAddSeatsAndSharedPoolServesEveryProduct()
        {
            var storage = new WorkplaceStorage();
            // Runs from yesterday to 100 days on, so the licence is live today.
            var live = (DateTime.Today.AddDays(-1), DateTime.Today.AddDays(100));
            // Only the first licence gives seats: the second is not for the web licence server,
            // and the third ends today, which already counts as expired.
            storage.FillLicenses(new List<SubscribeLicenseInfoDto>
            {
                new() { IsCorporate = true, IsForWebLicenseServer = true, Product = "Revit", WorkplaceCount = 2, StartDate = live.Item1, EndDate = live.Item2 },
                new() { IsCorporate = true, IsForWebLicenseServer = false, Product = "Renga", WorkplaceCount = 5, StartDate = live.Item1, EndDate = live.Item2 },
                new() { IsCorporate = true, IsForWebLicenseServer = true, Product = "AutoCAD", WorkplaceCount = 3, StartDate = live.Item1, EndDate = DateTime.Today },
            });
            Assert.Equal(2, storage.Revit.MaxWorkplaceCount);
            Assert.True(storage.HasLicenseFor(ProductFor.Revit));
            Assert.False(storage.HasLicenseFor(ProductFor.Renga));
            Assert.False(storage.HasLicenseFor(ProductFor.AutoCAD));

            // A corporate web server licence without a Product forms a shared pool that also
            // covers a product no licence names.
            storage.FillLicenses(new List<SubscribeLicenseInfoDto>
            {
                new() { IsCorporate = true, IsForWebLicenseServer = true, WorkplaceCount = 1, StartDate = live.Item1, EndDate = live.Item2 },
            });
            Assert.True(storage.HasLicenseFor(ProductFor.nanoCAD));
        }
    }
}
