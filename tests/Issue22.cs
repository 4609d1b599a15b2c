// Issue 22: debug and legacy components placed in the running game with the host's add.
using Xunit;

public class Issue22
{
}
