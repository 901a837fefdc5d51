using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MilaBex.Feature.Installation.Models;
using Xunit;

namespace MilaBex.Tests
{
    public class InstallationModelTests
    {
        [Theory]
        [InlineData(false, "http://127.0.0.1/solr/core1/select", "core1")]
        [InlineData(true, "http://127.0.0.1/12/core1/emselect", "core1")]
        public void IndexCoreName_ComesFromThePlainOrSharedEndpoint(bool shared, string endpoint, string core)
        {
            var model = new MilaBexConfigurationModel { IsSharedIndex = shared, SearchEndpoint = endpoint };
            Assert.Equal(core, model.IndexCoreName);
            var bound = new MilaBexConfigurationModel { SearchEndpoint = endpoint, IsSharedIndex = shared };
            Assert.Equal(core, bound.IndexCoreName);
        }

        [Fact]
        public void SolrPasswords_AreRequiredOnlyForAPlainIndex()
        {
            var plain = new CreateSearchIndexModel { RootItems = new[] { "/sitecore/content" }, IsSharedIndex = false };
            var shared = new CreateSearchIndexModel { RootItems = new[] { "/sitecore/content" }, IsSharedIndex = true };

            var errors = new List<ValidationResult>();
            Assert.False(Validator.TryValidateObject(plain, new ValidationContext(plain), errors, true));
            Assert.Equal(2, errors.Count);
            Assert.True(Validator.TryValidateObject(shared, new ValidationContext(shared), new List<ValidationResult>(), true));
        }
    }
}
