/*
 * An event's judging setup: judge count, whether the head referee scores, and their number.
 */
namespace eJudgeController
{
    class JudgingConfigDto
    {
        public int ExpectedJudgeCount { get; set; }
        public bool HeadRefIsScoring { get; set; } = false;
        public int HeadRefJudgeNo { get; set; } = 0;
    }
}
