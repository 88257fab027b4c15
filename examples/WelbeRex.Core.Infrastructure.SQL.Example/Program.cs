/*
 * Example host: a generic host with Autofac registers the data layer's module, hands the host's
 * configuration to ConfigurationHelper (SlamXConnection in appsettings.json or the environment
 * points at the SQL Server stand-in on this machine), then reads the stand-in's sample rows
 * through a few repositories and prints them.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.Domain.Helpers;
using WelbeRex.Core.Infrastructure.SQL.Configuration;

using var host = Host.CreateDefaultBuilder(args)
    .UseContentRoot(AppContext.BaseDirectory)
    .UseServiceProviderFactory(new AutofacServiceProviderFactory())
    .ConfigureContainer<ContainerBuilder>(builder => builder.RegisterModule<CoreInfrastructureSQLAutofacModule>())
    .Build();
ConfigurationHelper.Configuration = host.Services.GetRequiredService<IConfiguration>();

var platform = await host.Services.GetRequiredService<IPlatformRepository>().GetByNameAsync("Ethereum");
Console.WriteLine($"Platform {platform.Id} {platform.DisplayName} ({platform.BaseCurrency})");
foreach (var social in platform.Socials)
    Console.WriteLine($"  {social.DisplayOrder}. {social.ServiceName}: {social.UserURL}");

foreach (var service in await host.Services.GetRequiredService<ISocialServiceRepository>().GetSocialServicesAsync())
    Console.WriteLine($"Social service {service.Id} {service.Name}");

var collection = await host.Services.GetRequiredService<ICollectionConfigurationRepository>().GetByProductPathAsync("sample-collection");
Console.WriteLine($"Collection {collection.ProductPath}: {collection.Name} on {collection.Platform} at {collection.ContractAddress}");

foreach (var day in await host.Services.GetRequiredService<ISaleSummaryRepository>().GetDailyCollectionSaleSummariesAsync(collection.ProductPath))
    Console.WriteLine($"  {day.Date:yyyy-MM-dd}: {day.SaleCount} sales, volume {day.Volume}");

var allTime = await host.Services.GetRequiredService<IGlobalTransactionSummariesRepository>().GetAllTimeSummaryAsync();
Console.WriteLine($"All transactions: {allTime.TransactionCount}, volume {allTime.Volume}");
