// Lets the test exe reach the internal classes (InstallWSD).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
