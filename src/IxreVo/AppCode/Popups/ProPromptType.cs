/*
 * Lists two prompt kinds: one with response options, one taking user input.
 */
namespace IxreVo
{
    public enum ProPromptType
    {
        HasResponseOptionsPrompt,
        IsUserInputPrompt
    }
}
