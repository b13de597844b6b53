// Stand-in for the webcam capture library: MideRelService imports its namespace and calls
// nothing of it.
namespace WebCamLib
{
}
