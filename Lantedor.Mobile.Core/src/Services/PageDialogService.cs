/*
 * Shows alerts, input dialogs and action sheets, always handing the work to the main thread
 * through the thread service. Input dialogs go to the platform dialog service. Alerts use the
 * application's main page and action sheets use its current page, and both return a default when
 * no page exists. The command-based action sheets label their buttons with the display names of
 * commands that can execute, show the sheet through the string overload, and then run the command
 * whose display name matches the chosen label.
 */
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Commands;
using Lantedor.Mobile.Core.Mvvm;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services;

internal sealed class PageDialogService(IApplicationProvider applicationProvider, IThreadService threadService, ILogger<PageDialogService> logger, INativePageDialogService nativeService)
    : IPageDialogService
{
    private readonly INativePageDialogService _nativeService = nativeService;
    private readonly IThreadService _threadService = threadService;
    private readonly ILogger _logger = logger;      
    private readonly IApplicationProvider _applicationProvider = applicationProvider;

    /// <inheritDoc />
    public Task<string> ShowInputDialog(string title, string text, string ok, string cancel, int maxLength)
    {
        return _threadService.InvokeOnMainThreadAsync(async () => await _nativeService.ShowInputDialog(title, text, ok, cancel, maxLength));
    }

    /// <inheritDoc />
    public Task<string> ShowInputDialog(string title, string text, string ok, string cancel)
    {
        return _threadService.InvokeOnMainThreadAsync(async () => await _nativeService.ShowInputDialog(title, text, ok, cancel, -1));
    }

    /// <inheritDoc />
    public Task DisplayAlertAsync(string title, string message, string cancelButton)
    {
        return _threadService.InvokeOnMainThreadAsync( async () =>
        {
            var mainPage = GetMainPage();
            
            if(mainPage is not null)
            {
                await mainPage.DisplayAlert(title, message, cancelButton);
            }
        });
    }

    /// <inheritDoc />
    public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
    {
        return _threadService.InvokeOnMainThreadAsync( async () =>
        {
            var mainPage = GetMainPage();

            // With no main page the result is false, which callers cannot tell apart from a press
            // on the cancel button.
            return mainPage is not null
                ? await mainPage.DisplayAlert(title, message, acceptButton, cancelButton)
                : false;
        });
    }

    /// <inheritDoc />
    public Task<string?> DisplayActionSheetAsync(string title, string cancelButton, string? destroyButton, params string[] otherButtons)
    {
        return _threadService.InvokeOnMainThreadAsync( () =>
        {
            // Unlike the alerts, action sheets use the current page rather than the main page.
            var mainPage = _applicationProvider.CurrentPage;
            return mainPage is not null
                ? mainPage.DisplayActionSheet(title, cancelButton, destroyButton, otherButtons)
                : Task.FromResult<string?>(null);
        });
    }

    /// <inheritDoc />
    public Task DisplayActionSheetAsync(string title, string cancelButton, ExtendedCommand? destroyCommand, IList<ExtendedCommand> commands)
    {
        return _threadService.InvokeOnMainThreadAsync( async () =>
        {
            // A destroy command that is null or cannot execute gets no button, because its label
            // is passed as null.
            var action = await DisplayActionSheetAsync(
                title,
                cancelButton,
                destroyCommand != null && destroyCommand.CanExecute() ? destroyCommand.DisplayName : null,
                commands
                    .Where(c => c.CanExecute())
                    .Select(c => c.DisplayName)
                    .ToArray());

            var result = action; //To copy this value in the lambda that evaluates the delegate
            // The destroy command is appended so its label can match too, and the null check
            // covers a missing destroy command. A cancel or a dismissed sheet returns a label or
            // null that matches no command, so nothing runs. When display names repeat, the first
            // match in list order wins, with the destroy command checked last.
            var commandToExecute = commands.Append(destroyCommand).FirstOrDefault(c => c != null && c.DisplayName == result);

            if (commandToExecute != null)
            {
                _logger.LogInformation("action sheet command {commandToExecute} was executed", commandToExecute.DisplayName);
                commandToExecute.Execute();
            }
        });
    }

    /// <inheritDoc />
    public Task DisplayActionSheetAsync<T>(string title, string cancelButton, string destroyButton, IList<ExtendedCommand<T>> commands, Func<T?> getCommandParameter)
    {
		// The parameter delegate is called once for each command's CanExecute check and again for
		// Execute, so its value is read fresh each time.
		return _threadService.InvokeOnMainThreadAsync(async () =>
		{
			var action = await DisplayActionSheetAsync(
				title,
				cancelButton,
				destroyButton,
				commands
					.Where(c => c.CanExecute(getCommandParameter.Invoke()))
					.Select(c => c.DisplayName)
					.ToArray());

			var result = action; //To copy this value in the lambda that evaluates the delegate
			// Only the listed commands are searched; the destroy button here is a plain label, so
			// choosing it runs nothing.
			var commandToExecute = commands.FirstOrDefault(c => c.DisplayName == result);

			if (commandToExecute is not null)
			{
				_logger.LogInformation("action sheet command {commandToExecute} was executed", commandToExecute.DisplayName);
				commandToExecute.Execute(getCommandParameter.Invoke());
			}
		});
	}

    private Page? GetMainPage() => _applicationProvider.MainPage;

}
