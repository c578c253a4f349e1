/*
 * Event delegate with the standard .NET sender and EventArgs signature.
 */
using System;

namespace Fenvivel.Entities
{
    public delegate void FindPathHandler(object sender, EventArgs e);
}
