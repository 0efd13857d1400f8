/*
 * Holds the settings of a question session: test, group, aircraft, chapters, difficulty filters,
 * order and display variants, delay, search text and position. The copy constructor copies each
 * property but shares the referenced Test, Group, Aircraft, chapter set and question sequence with
 * the source. ToJson writes a nested subset: test, group and aircraft as small objects, enums as
 * integers and Delay as seconds. SelectedChapters, Questions, Timestamp and Synchronized are left
 * out.
 */
using CommonLibrary;
using Newtonsoft.Json;
using DrareVia.Core.Utils;
using System;
using System.Collections.Generic;

namespace DrareVia.Core.Models
{
    public class Session : IJsonSerializable
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public Test Test { get; set; }

        public Group Group { get; set; }

        public Aircraft Aircraft { get; set; }

        /// <summary>
        /// New sessions start with the AnswerQuestion render variant.
        /// </summary>
        public AnswerRenderVariant AnswerRenderVariant { get; set; } = AnswerRenderVariant.AnswerQuestion;

        /// <summary>
        /// DateTime.MinValue stands for no timestamp set.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.MinValue;

        public HashSet<Chapter> SelectedChapters { get; set; }

        public IEnumerable<Question> Questions { get; set; }

        public bool Easy { get; set; }

        public bool Hard { get; set; }

        public bool Neutral { get; set; }

        public bool FlaggedOnly { get; set; }

        public AskQuestionVariant AskQuestionVariant { get; set; }

        public ShowAnswerVariant ShowAnswerVariant { get; set; }

        public QuestionOrderVariant QuestionOrderVariant { get; set; }

        public TimeSpan Delay { get; set; }

        public string SearchText { get; set; }

        public int Position { get; set; }

        public RotationDirection RotationDirection { get; set; }

        public bool Synchronized { get; set; }

        /// <summary>
        /// A session built with the parameterless constructor has Id 0, so it reads as default
        /// until an Id is assigned.
        /// </summary>
        public bool IsDefault
        {
            get => Id == 0;
        }

        public Session()
        {

        }

        /// <summary>
        /// Reference properties are shared, not duplicated: adding a chapter to the copy's
        /// SelectedChapters also changes the source's set. A null argument throws on the first
        /// read.
        /// </summary>
        public Session(Session session)
        {
            Id = session.Id;
            Name = session.Name;
            Test = session.Test;
            Group = session.Group;
            Aircraft = session.Aircraft;
            SelectedChapters = session.SelectedChapters;
            Questions = session.Questions;
            Easy = session.Easy;
            Hard = session.Hard;
            Neutral = session.Neutral;
            FlaggedOnly = session.FlaggedOnly;
            AskQuestionVariant = session.AskQuestionVariant;
            ShowAnswerVariant = session.ShowAnswerVariant;
            QuestionOrderVariant = session.QuestionOrderVariant;
            Delay = session.Delay;
            SearchText = session.SearchText;
            Position = session.Position;
            RotationDirection = session.RotationDirection;
            AnswerRenderVariant = session.AnswerRenderVariant;
            Timestamp = session.Timestamp;
            Synchronized = session.Synchronized;
        }

        /// <summary>
        /// The nested writers read Test, Group and Aircraft members with no null checks. Delay goes
        /// out as total seconds, so 1.5 minutes gives 90.
        /// </summary>
        public string ToJson()
        {
            JsonBuilder jb = new JsonBuilder();
            jb.WriteObject(builder =>
            {
                builder
                    .WriteProperty("id", Id)
                    .WriteProperty("name", Name)
                    .WriteObject("test", test =>
                    {
                        test
                            .WriteProperty("id", Test.Id)
                            .WriteProperty("name", Test.Name);
                    })
                    .WriteObject("group", group =>
                    {
                        group
                            .WriteProperty("id", Group.Id)
                            .WriteProperty("name", Group.Name)
                            .WriteProperty("abbreviation", Group.Abbreviation);
                    })
                    .WriteObject("aircraft", aircraft =>
                    {
                        aircraft
                            .WriteProperty("id", Aircraft.Id)
                            .WriteProperty("name", Aircraft.Name);
                    })
                    .WriteProperty("easy", Easy)
                    .WriteProperty("hard", Hard)
                    .WriteProperty("neutral", Neutral)
                    .WriteProperty("flaggedOnly", FlaggedOnly)
                    .WriteProperty("askQuestionVariant", (int)AskQuestionVariant)
                    .WriteProperty("questionOrderVariant", (int)QuestionOrderVariant)
                    .WriteProperty("showAnswerVariant", (int)ShowAnswerVariant)
                    .WriteProperty("delay", Delay.TotalSeconds)
                    .WriteProperty("searchText", SearchText)
                    .WriteProperty("position", Position)
                    .WriteProperty("rotationDirection", (int)RotationDirection)
                    .WriteProperty("answerRenderVariant", (int)AnswerRenderVariant);
            });

            return jb.ToString();
        }
    }
}
