/*
 * Validates a media item's name and description with a FluentValidation rule set wrapped by
 * ValidatorBase. The name must be non-empty, one to fifty characters long, use only characters
 * valid in a file name and pass the IsSecure text check. The description must fit the length
 * pattern and pass the same check.
 */
using FluentValidation;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.Resources;
using System.Text.RegularExpressions;

namespace Lantedor.Mobile.Core.Validators
{
    internal class MediaItemValidator : ValidatorBase<MediaItem>
    {
        private const string _fileNameRegex = "^.{1,50}$";
        /// <summary>
        /// The whole description, line breaks included, must be at most 2048 characters long.
        /// </summary>
        private const string _fileDescriptionRegex = "\\A[\\s\\S]{0,2048}\\z";

        public MediaItemValidator() : base(new MediaItemFluentValidator())
        {
        }

        private class MediaItemFluentValidator : AbstractValidator<MediaItem>
        {
            public MediaItemFluentValidator()
            {
                RuleFor(mediaItem => mediaItem.Name).NotEmpty()
                    .WithMessage($"{ResourcesProvider.GetString(Resources.ResourceKeys.STE_LABEL_NAME)}: {ResourcesProvider.GetString(Resources.ResourceKeys.STE_MESSAGE_ERROR_CANNOT_BE_EMPTY)}");

                // A null name passes this rule, leaving the NotEmpty rule to report it. The
                // file-name character check runs first, so a name that fails it never reaches
                // IsSecure.
                RuleFor(mediaItem => mediaItem.Name).Matches(_fileNameRegex).Must(name =>
                {
                    if (name == null)
                    {
                        return true;
                    }

                    if (!name.ContainsOnlyValidCharactersForFileName())
                    {
                        return false;
                    }

                    return name.IsSecure().TextErrorType == Enums.TextErrorType.None;
                }).WithMessage($"{ResourcesProvider.GetString(Resources.ResourceKeys.STE_LABEL_NAME)}: {ResourcesProvider.GetString(Resources.ResourceKeys.STE_MESSAGE_ERROR_INVALID_FORMAT)}");

                // \A and \z anchor the whole string, so the Multiline option, which only changes ^
                // and $, does not let a single line meet the limit on its own. A null description
                // passes the Must check.
                RuleFor(mediaItem => mediaItem.Description).Matches(_fileDescriptionRegex, RegexOptions.Multiline)
                    .Must(description => description == null || description.IsSecure().TextErrorType == Enums.TextErrorType.None)
                    .WithMessage($"{ResourcesProvider.GetString(Resources.ResourceKeys.STR_DESCRIPTION)}: {ResourcesProvider.GetString(Resources.ResourceKeys.STE_MESSAGE_ERROR_INVALID_FORMAT)}");
            }
        }
    }
}
