/*
 * Checks that SearchModelFetcher reads the result template fields and the core override from the
 * rendering datasource, or from the context item when no datasource is set. Each test starts from
 * a reset site, the web database and an empty rendering context.
 */
using MilaBex.Foundation.Core.Fetchers;
using Sitecore.Data;
using Sitecore.Mvc.Presentation;
using Xunit;

namespace MilaBex.Tests
{
    public class SearchModelFetcherTests
    {
        public SearchModelFetcherTests()
        {
            TestSite.Reset();
            Sitecore.Context.Database = Database.GetDatabase("web");
            Sitecore.Context.Item = Sitecore.Context.Database.GetItem("/sitecore/content/Home");
            // No datasource is set here, so the second test exercises the context-item fallback.
            RenderingContext.Current = new RenderingContext();
        }

        [Fact]
        public void ResultTemplateFieldsAndOverrideCore_ComeFromTheDatasource()
        {
            RenderingContext.Current.Rendering.DataSource = "/sitecore/content/Home/Search";
            var fetcher = new SearchModelFetcher();

            var fields = fetcher.GetResultTemplateFields();
            Assert.Equal("title_t", fields.TitleField);
            Assert.Equal("url_s", fields.UrlField);
            Assert.Equal("date_dt", fields.DateField);
            // The ribbon field and the override core name are expected as empty strings, not null.
            Assert.Equal("", fields.RibbonField);
            Assert.Equal("", fetcher.GetOverrideCoreIndexName());
        }

        [Fact]
        public void WithoutDatasource_TheContextItemIsRead()
        {
            Sitecore.Context.Item = Sitecore.Context.Database.GetItem("/sitecore/content/Home/Search");
            Assert.Equal("title_t", new SearchModelFetcher().GetResultTemplateFields().TitleField);
        }
    }
}
