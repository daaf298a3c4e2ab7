using System.Runtime.CompilerServices;

// The streamers, throttlers and muxers are internal; the server tests drive them directly.
[assembly: InternalsVisibleTo("Lantedor.Server.Tests")]
