// Stand-in for the dialogue library's WaitForMessage sequencer command: a sequence step that is done once Sequencer.Message sends its message.
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandWaitForMessage
    {
        private readonly string _message;

        public bool IsDone { get; private set; }

        public SequencerCommandWaitForMessage(string message)
        {
            _message = message;
            Sequencer.MessageSent += OnMessageSent;
        }

        private void OnMessageSent(string message)
        {
            if (message == _message)
            {
                IsDone = true;
                Sequencer.MessageSent -= OnMessageSent;
            }
        }
    }
}
