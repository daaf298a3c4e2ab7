/*
 * Contract for opening a given Uri, with completion reported through the returned Task.
 */
using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services;
public interface IBrowserService
{
    Task OpenUriAsync(Uri uri);
}
