/*
 * Runs as a Revit external command under manual transaction mode. It checks the license, offers
 * activation when the feature is not allowed, and opens the main form only once a fresh check
 * passes.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VelmeBex.Licensing;

namespace VelmeBex;

[Transaction(TransactionMode.Manual)]
public class EntryCommand : IExternalCommand
{
    public virtual Result Execute(
       ExternalCommandData commandData,
       ref string message,
       ElementSet elements)
    {
        try
        {
            var hwnd = commandData.Application.MainWindowHandle;
            var license = LicenseManager.Current.EnsureLicensed(false);
            if (!license.IsFeatureAllowed)
            {
                var revitVersion = commandData.Application.Application?.VersionNumber;
                var activated = ActivationWindow.ShowForActivation(hwnd, null, revitVersion);
                if (!activated)
                {
                    message = license.Message ?? "A valid license is required to use VelmeBex.";
                    return Result.Cancelled;
                }

                // The license is queried again after activation because a completed window alone
                // does not prove the feature is now allowed; a second refusal cancels the command.
                license = LicenseManager.Current.EnsureLicensed(false);
                if (!license.IsFeatureAllowed)
                {
                    message = license.Message ?? "License activation did not complete successfully.";
                    return Result.Cancelled;
                }
            }

            App.ThisApp.ShowForm(commandData.Application);
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            // Any exception becomes a Failed result, with its text passed back as Revit's message.
            message = ex.Message;
            return Result.Failed;
        }
    }
}
