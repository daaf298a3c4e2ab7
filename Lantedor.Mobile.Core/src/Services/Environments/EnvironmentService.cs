/*
 * Holds the registered IEnvironment implementations and answers whether an environment is active
 * by matching its Id. Construction fails unless Production and Development are both registered.
 * Duplicate Ids are rejected at construction and again after each later batch of added services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Diagnostics;
using Lantedor.Mobile.Core.Events;
using Lantedor.Mobile.Core.Extensions;

namespace Lantedor.Mobile.Core.Services.Environments;

internal sealed class EnvironmentService : AggregatedService<IEnvironment>, IEnvironmentService
{
	public EnvironmentService(AggregatedServiceAddedEvent aggregatedServiceAddedEvent, IServiceLocator serviceLocator) : base(aggregatedServiceAddedEvent, serviceLocator)
	{
		VerifyCoreEnvironmentExists(CoreEnvironment.Production);
		VerifyCoreEnvironmentExists(CoreEnvironment.Development);
		// This runs after the core checks, so a missing core environment is reported before any
		// duplicate.
		DetectDuplicateRegistration();
	}


	public bool IsActive(CoreEnvironment environment) => IsActive(environment.ToText());

	public bool IsActive(string environmentId)
	{
		// An unknown Id yields false rather than throwing. Because duplicates are rejected,
		// FirstOrDefault can match at most one environment.
		return FindEnvironmentById(environmentId)?.IsActive() ?? false;
	}

	protected override void OnServicesAdded(IEnumerable<IEnvironment> services)
	{
		base.OnServicesAdded(services);
		// This is re-run because a newly added environment can reuse an Id that is already
		// registered.
		DetectDuplicateRegistration();
	}

	private IEnvironment FindEnvironmentById(string environmentId)
	{
		return AggregatedServiceItems.FirstOrDefault(environment => environment.Id == environmentId);
	}

	private void VerifyCoreEnvironmentExists(CoreEnvironment coreEnvironment)
	{
		// Guard.IsNotNull throws ArgumentNullException when no registered environment has the core
		// environment's text Id.
		Guard.IsNotNull(FindEnvironmentById(coreEnvironment.ToText()));
	}

	private void DetectDuplicateRegistration()
	{
		var duplicateGroups = AggregatedServiceItems.GroupBy(environmentRequirements => environmentRequirements.Id)
			.Where(group => group.Count() > 1);

		//Cannot have multiple environments with the same ID
		//Because we are not sure which one will be used for ValueProvider's environment specification
		if (duplicateGroups.Any())
		{
			// The message lists each repeated Id with its count, so two registrations of one Id
			// appear as that Id followed by :2.
			throw new InvalidOperationException($"Duplicate {nameof(IEnvironment)}s were registered: [{string.Join(", ", duplicateGroups.Select(group => $"{group.Key}:{group.Count()}"))}]");
		}
	}
}
