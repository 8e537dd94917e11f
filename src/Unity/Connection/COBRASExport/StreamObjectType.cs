/*
 * Numbered kinds of stream object: voice names, greetings, post-greeting recordings and handler
 * prompts.
 */
namespace Calranex.Unity.Connection.COBRASExport
{
    public enum StreamObjectType
    {
        VoiceName = 0,
        Greeting = 1,
        PostGreetingRecording = 2,
        InterviewHandlerQuestion = 3,
        NameLookupHandlerGreeting = 4
    }
}
