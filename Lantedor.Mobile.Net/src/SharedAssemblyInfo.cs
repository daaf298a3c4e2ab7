using System;
using System.Reflection;

[assembly: CLSCompliant(true)]
[assembly: AssemblyCompany("Lantedor")]
[assembly: AssemblyProduct("Lantedor™ Mobile Server")]
[assembly: AssemblyDescription("Lantedor Mobile Server - Companion for the Lantedor™ Security Center Video Management System. Lantedor Mobile Server allows remote users to access live video, play back video, monitor alarms, receive push notifications and perform many operations from the safety and security of their mobile device and computer.")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyVersion("3.2.0.0")]
[assembly: AssemblyFileVersion("3.2.0.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Lantedor.Mobile.Server")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Lantedor.Server.Tests")]
