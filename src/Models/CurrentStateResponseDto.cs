/*
 * Group current-state reply; a missing HasCurrentDiver field reads as false.
 */
namespace eJudgeController.Models
{
    class CurrentStateResponseDto
    {
        public bool HasCurrentDiver { get; set; } = false;

    }
}
