using System;
using Newtonsoft.Json.Linq;
using Serilog;
using Terminal.Sdk.Models;
using Terminal.Sdk.Services;

namespace Terminal.Sdk.Example
{
    public static class Program
    {
        // dotnet run --project examples/Terminal.Sdk.Example -- <server> <componentKey> <token>
        public static void Main(string[] args)
        {
            ILogger logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
            var settings = new TerminalSdkSettings
            {
                Server = args[0], ComponentKey = args[1], ComponentToken = args[2], UseDefaultAttributes = true
            };
            var deviceService = new DeviceService(logger);
            using var terminalService = new TerminalService(settings, deviceService, logger);

            terminalService.OnConfigUpdated<JObject>(
                config => logger.Information("[Example]: Config {Config}", config.ToString()));
            terminalService.OnTaskCreated<JObject>("echo", task => terminalService
                .TaskCompleteAsync(task.Id, TerminalTaskStatus.Success, task.Payload).Wait());

            terminalService.ConnectWithMqAsync().Wait();
            Console.WriteLine("Connected; press Enter to stop");
            Console.ReadLine();
        }
    }
}
