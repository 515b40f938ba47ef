namespace SerialTepl
{
    /// <summary>
    /// Описание кода качества для истории и статуса задач: та же таблица, что у
    /// ReaderTepl.Tasker.GetQualityDescription.
    /// </summary>
    public static class Qualities
    {
        public static string GetCommentQualities(int qualit)
        {
            return ReaderTepl.Tasker.GetQualityDescription(qualit);
        }
    }
}
