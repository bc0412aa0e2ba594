// Stand-in for Ink.Runtime: every call is handed on to the real ink runtime, the npm package
// inkjs (its dist/ink.js, embedded in this assembly), run by the Jint JavaScript engine. One engine
// loads ink.js once; each Story wraps a JavaScript story.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jint;
using Jint.Native;

namespace Ink.Runtime
{
    static class InkJs
    {
        static Engine engine;
        static JsValue storyClass;

        internal static Engine Engine
        {
            get
            {
                if (engine == null)
                {
                    engine = new Engine();
                    using (var reader = new StreamReader(typeof(InkJs).Assembly.GetManifestResourceStream("ink.js")))
                    {
                        engine.Execute(reader.ReadToEnd());
                    }
                    storyClass = engine.Evaluate("inkjs.Story");
                }
                return engine;
            }
        }

        internal static JsValue NewStory(string json) => Engine.Construct(storyClass, json);

        internal static JsValue Call(JsValue target, string method, params JsValue[] args) => Engine.Invoke(target.Get(method), target, args);

        internal static List<string> Strings(JsValue array) => array.IsNull() || array.IsUndefined()
            ? new List<string>()
            : array.AsArray().Select(v => v.AsString()).ToList();

        internal static object ToObject(JsValue value)
        {
            if (value.IsNull() || value.IsUndefined()) return null;
            if (value.IsBoolean()) return value.AsBoolean();
            if (value.IsString()) return value.AsString();
            if (value.IsNumber())
            {
                double d = value.AsNumber();
                // A float variable holding a whole value such as 2.0 comes back here as int 2,
                // whereas Ink.Runtime returns a float for float variables.
                return d == System.Math.Floor(d) ? (object)(int)d : (float)d;
            }
            return value.ToObject();
        }
    }

    public class Story
    {
        readonly JsValue js;

        public Story(string json)
        {
            js = InkJs.NewStory(json);
            state = new StoryState(js);
            variablesState = new VariablesState(js);
        }

        public StoryState state { get; }
        public VariablesState variablesState { get; }
        public bool canContinue => js.Get("canContinue").AsBoolean();
        public string currentText => js.Get("currentText").AsString();
        public List<string> currentTags => InkJs.Strings(js.Get("currentTags"));
        public List<string> globalTags => InkJs.Strings(js.Get("globalTags"));

        /// <summary>
        /// Choice here carries only text and sourcePath, while Ink.Runtime's Choice also has an
        /// index and more.
        /// </summary>
        public List<Choice> currentChoices => js.Get("currentChoices").AsArray()
            .Select(c => new Choice { text = c.Get("text").AsString(), sourcePath = c.Get("sourcePath").AsString() })
            .ToList();

        public string Continue() => InkJs.Call(js, "Continue").AsString();
        public void ChooseChoiceIndex(int choiceIdx) => InkJs.Call(js, "ChooseChoiceIndex", choiceIdx);
        public void ChoosePathString(string path) => InkJs.Call(js, "ChoosePathString", path);
        public List<string> TagsForContentAtPath(string path) => InkJs.Strings(InkJs.Call(js, "TagsForContentAtPath", path));
    }

    public class Choice
    {
        public string text;
        public string sourcePath;
    }

    public class StoryState
    {
        readonly JsValue story;
        internal StoryState(JsValue story) { this.story = story; }

        // The story swaps its state object while it continues, so it is looked up on each call.
        JsValue js => story.Get("state");

        public string currentPathString
        {
            get
            {
                JsValue path = js.Get("currentPathString");
                return path.IsNull() || path.IsUndefined() ? null : path.AsString();
            }
        }

        public string ToJson() => InkJs.Call(js, "ToJson").AsString();
        public void LoadJson(string json) => InkJs.Call(js, "LoadJson", json);
    }

    public class VariablesState
    {
        readonly JsValue story;
        internal VariablesState(JsValue story) { this.story = story; }
        JsValue js => story.Get("variablesState");

        /// <summary>Null for a variable that the story does not declare.</summary>
        public object this[string variableName]
        {
            get => InkJs.ToObject(InkJs.Call(js, "$", variableName));
            set => InkJs.Call(js, "$", variableName, JsValue.FromObject(InkJs.Engine, value));
        }
    }
}
