using System;
using System.Linq;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Container;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Services;
using Microsoft.Maui.Hosting;

// Builds the mobile core the way an app does, then checks a password and a media name through it.
var container = new MobileCoreContainer();
MauiApp.CreateBuilder().UseMobileCore(container);

var password = args.Length > 0 ? args[0] : "correct horse battery staple";
Console.WriteLine($"Password strength: {container.Resolve<IPasswordStrengthService>().EvaluatePasswordStrength(password)}");

var validation = container.Resolve<IValidationService>();
var item = new MediaItem { Name = args.Length > 1 ? args[1] : "Lobby camera" };
Console.WriteLine(validation.TryValidate(item, out var errors)
    ? $"Media name '{item.Name}' is valid"
    : $"Media name '{item.Name}' is not valid: {string.Join("; ", errors.Select(e => e.ErrorMessage))}");
