using System;


namespace ELSARO
{
namespace Events
{


/// <summary>
/// Interface class for the NewBufferEventArgs
/// </summary>
public class NewBufferEventArgs
{

/// <summary>
/// Constructor
/// </summary>
public NewBufferEventArgs(Buffer buffer)
{
// Holds the reference as given; null is not rejected here.
BufferObj = buffer;
}

/// <summary>
/// Retrieve the buffer that is new
/// </summary>
public Buffer BufferObj { get; private set; }


} // public class NewBufferEventArgs

} // namespace Events
} // namespace ELSARO
