// Stand-in for the ODA Teigha .NET library: the Eyeshot stand-in reads and writes the drawing's group codes.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("devDept.Eyeshot")]
