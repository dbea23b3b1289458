using PRIVIVAN.Model;

/// <summary>
/// Provides a Base Functionality (Break-Factor)
/// </summary>
public interface IItemBreakable
{
    /// <summary>
    /// Break factor an item starts with before any adjustment.
    /// </summary>
    int baseBF { get; } // Base-Factor
}
