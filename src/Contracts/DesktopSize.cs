namespace EvteTo.Horizon.Client.Contracts;

// A remote resolution in pixels; 0 x 0 follows the client.
public readonly record struct DesktopSize(int Width, int Height);
