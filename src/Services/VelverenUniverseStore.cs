using Billing.Shared.DataTranferObjects;
using System.Text.Json;

namespace Billing.Client.Services
{
    /// <summary>
    /// Loads the organisations ("organizations") and the configuration ("config") on first use and
    /// keeps them; later calls do not reload.
    /// </summary>
    public class VelverenUniverseStore : IVelverenUniverseStore
    {
        private readonly HttpClient httpClient;
        private readonly JsonSerializerOptions jsonOptions;

        public VelverenUniverseStore(HttpClient httpClient)
        {
            this.httpClient = httpClient;
            jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        }

        /// <summary>Empty until loaded, so a page that draws before the answer shows no names instead of failing.</summary>
        public Dictionary<string, OrganizationDto> Organization { get; } = new();

        public ConfigDto Config { get; private set; }

        public async Task GetOrganizationData()
        {
            if (Organization.Count > 0)
            {
                return;
            }

            var content = await GetString("organizations");
            foreach (var organization in JsonSerializer.Deserialize<List<OrganizationDto>>(content, jsonOptions))
            {
                Organization[organization.id] = organization;
            }
        }

        public async Task GetConfigData()
        {
            if (Config != null)
            {
                return;
            }

            var content = await GetString("config");
            Config = JsonSerializer.Deserialize<ConfigDto>(content, jsonOptions);
        }

        private async Task<string> GetString(string path)
        {
            var response = await httpClient.GetAsync(path);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(content);
            }

            return content;
        }
    }
}
