/*
 * Keeps the help entries in memory and shows one as a modal. Load reads the JSON list from a file
 * or writes the built-in defaults, and must run before GetHelpInfo or ShowHelpInfo, which search
 * the loaded list. ShowHelpInfo copies the entry's title and text into a modal view model and
 * passes it to the application service.
 */
using Dyno.UI.Components;
using Dyno.UI.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Dyno.UI.Services;

public class HelpInfoService
{
    private List<HelpInfo>? _helpInfos;
    private readonly IApplicationService _applicationService;

    public HelpInfoService(IApplicationService applicationService)
    {
        _applicationService = applicationService;
    }

    public void ShowHelpInfo(string key)
    {
        var info = GetHelpInfo(key);

        var viewModel = new HelpModalViewModel()
        {
            InfoTitle = info.Title,
            InfoText = info.Text
        };

        _applicationService.ShowModal(viewModel);
    }

    public HelpInfo GetHelpInfo(string key)
    {
        // Keys must be unique, as SingleOrDefault throws when more than one entry matches. A
        // missing key yields a placeholder entry rather than null, so callers need no null check.
        var helpInfo = _helpInfos!.SingleOrDefault(x => x.Key == key);
        if(helpInfo == null)
        {
            helpInfo = new HelpInfo();
            helpInfo.Title = "Not available";
            helpInfo.Text = "No help information is avaliable for this topic.";
        }
        return helpInfo;
    }

    public void Load(string filePath)
    {
        if(!File.Exists(filePath))
        {
            _helpInfos = Default();
            Store(filePath);
        }
        else
        {
            var json = File.ReadAllText(filePath);
            _helpInfos = JsonSerializer.Deserialize<List<HelpInfo>>(json)!;
            // A file with fewer entries than the built-in list is replaced wholly by the defaults
            // and rewritten, discarding its content: a file with 2 entries becomes the 3 defaults.
            // A file with at least as many entries is kept as read.
            if(_helpInfos.Count < Default().Count)
            {
                _helpInfos = Default();
                Store(filePath);
            }
        }
    }

    public void Store(string filePath)
    {
        // Writes the whole in-memory list, indented; Load uses this both to create the file and to
        // reset it.
        var json = JsonSerializer.Serialize(_helpInfos, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(filePath, json);
    }

    private List<HelpInfo> Default()
    {
        // The default entries leave Language unset.
        var helpInfos = new List<HelpInfo>();
        helpInfos.Add(new HelpInfo
        {
            Key = "run-colors",
            Title = "Run Colors",
            Text = "The run colors will determine the colors the runs will have when loaded into the chart viewer.\r\n" +
            "You can change the individual colors to suite your preference."
        });

        helpInfos.Add(new HelpInfo
        {
            Key = "dynamic-test-mode",
            Title = "Dynamic test mode",
            Text = "The Mode determine on what speed signal the test is controlled.\r\n" +
            "Choises are 'Speed' or 'Rpm'\r\n\r\n" +
            "The individual settings are stored per mode."
        });

        helpInfos.Add(new HelpInfo
        {
            Key = "dynamic-test-brakepercentage",
            Title = "Dynamic test brake percentage",
            Text = "The amount of fixed load (in percent) the brake will apply during the test.\r\n" +
            "The brake is activated when the test is started and will be deactivated when the test is stopped.\r\n\r\n" +
            "Use this setting to increase the duration of the test.\r\n\r\n" +
            "To slow down the roller after the test use the 'Auto brake after test' settings."
        });

        return helpInfos;
    }
}
