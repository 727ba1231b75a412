/*
 * Four quest states; NotStarted, member zero, is the default value.
 */
namespace KhmerAdventure.Core
{
    public enum QuestState
    {
        NotStarted,
        Active,
        ReadyToTurnIn,
        Completed
    }
}
