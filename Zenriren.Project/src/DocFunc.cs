/*
 * Recalculates the open steps of every unclosed document in one folder. It also builds a printable
 * tree of a folder's steps, showing which answer leads from one step to the next. The tree holds
 * StepInfo nodes of two kinds: step nodes, whose Follow list holds answer branches, and branch
 * nodes, whose Follow list holds the steps reached by that answer. GetStepInfo places each step
 * under its predecessor over repeated passes, and ToString(int) renders the result depth-first
 * with indentation.
 */
using log4net;
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenriren.Project
{
    public class DocFunc
    {
        /// <summary>
        /// Recalc all Open Doc Steps, of a specific Cat
        /// </summary>
        public MethodResult RecalcOpenStepsCat(Guid catid, Guid userid, bool execAutoSteps)
        {
            ILog l = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            MethodResult ret = new MethodResult(false);
            DateTime tbegin = DateTime.Now;

            // Each unclosed document of the folder is handed to its own DocWorker and processed
            // one after another; the count only feeds the log lines.
            List<FrRow> opendocs = DB.Rn.doc.Get_DocsNotClosed(catid);
            l.Debug("Open Documents: " + opendocs.Count);

            int i = 0;
            foreach (var d in opendocs)
            {
                // i is post-incremented, so the first document logs as 0/N and the last as N-1/N.
                l.Debug("Recalc " + i++ + "/" + opendocs.Count + ": " + d.Get<string>("filename"));
                DocWorker dw = new DocWorker(d);
                dw.RecalcOpenSteps(userid, execAutoSteps);
            }
            l.Debug("Done, after: " + NetBaseObjects.PpElapsedString(tbegin));
            return ret;
        }

    }
    // Steptree
    public class StepInfo
    {
        public Guid stepid { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// For a step node, these are its answer branches; for a branch node, they are the steps
        /// that follow that answer.
        /// </summary>
        public List<StepInfo> Follow { get; set; }
        public bool Error { get; set; }
        public string ErrorText { get; set; }

        /// <summary>
        /// Creates a branch or marker node with a fresh Guid as stepid, so it cannot match a real
        /// step id in GetStepInfo's lookup.
        /// </summary>
        public StepInfo(string _name)
        {
            Name = _name;
            Error = false;
            ErrorText = "";
            stepid = Guid.NewGuid();
            Follow = new List<StepInfo>();
        }
        public StepInfo(FrRow row)
        {
            Name = row.Get<string>("name");
            stepid = row.Get<Guid>("stepid");
            Error = false;
            ErrorText = "";
            Follow = new List<StepInfo>();
            // Every step gets the default branch '»' first; successors without a prestepanswer
            // attach to it.
            Follow.Add(new StepInfo("»"));      // immer das gleiche

            int typ = row.Get<int>("steptyp");
            Dictionary<string, string> answers = DB.Rn.step.Get_StepAnswers(this.stepid);
            string sanswer = "";
            // Each answer key becomes a branch, and the values are joined into the displayed name.
            // For answers {a: 'Yes', b: 'No'}, a step named 'Check' shows as 'Check (Yes, No)'
            // with branches '»', 'a' and 'b'.
            foreach (var a in answers.Keys)
            {
                // add default
                Follow.Add(new StepInfo(a));
                if (sanswer.Length > 0) sanswer += ", ";
                sanswer += answers[a];
            }
            if (sanswer.Length > 0) this.Name = this.Name + " (" + sanswer + ")";

        }

        public string ToString()
        {
            return Name;
        }
        /// <summary>
        /// to String, with ident, and it's followers
        /// </summary>
        public string ToString(int indent)
        {
            string s = new string(' ', indent);
            s += ToString();
            s += "\r\n";
            string ss = "";
            string sf = "";
            // Branches without children are skipped, and '»' is printed before the other branches
            // whatever its list position. Each level adds four spaces, so a step at 0 has its
            // branches at 4 and their steps at 8.
            foreach (var l in this.Follow)
            {
                if (l.Follow.Count > 0)
                {
                    // answer default first..
                    if (l.Name == "»")
                        ss += l.ToString(indent + 4);
                    else
                        sf += l.ToString(indent + 4);
                }
            }
            s = s + ss + sf;
            return s;
        }

        public static StepInfo GetStepInfo(Guid catid)
        {
            ILog l = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

            List<FrRow> steps = DB.Rn.step.Cache_StepsOfCat(catid);
            Dictionary<Guid, StepInfo> all = new Dictionary<Guid, StepInfo>();

            bool tryagain = true;
            int counter = 3;

            // The root is registered under Guid.Empty, so steps with an empty prestepid attach to
            // Start's '»' branch.
            StepInfo ret = new StepInfo("Start");
            ret.Follow.Add(new StepInfo("»"));
            all.Add(Guid.Empty, ret);


            // A step can only be placed once its predecessor is in all, so the list is scanned
            // again after any pass that placed a step. A step listed before its predecessor is
            // picked up in a later pass, and the loop ends after a pass that places nothing.
            while (tryagain && counter > 0)
            {
                l.Debug("While Counter: " + counter);
                tryagain = false;
                foreach (var s in steps)
                {
                    // Suchen nach
                    if (!all.ContainsKey(s.Get<Guid>("stepid")))
                    {
                        StepInfo prestep;
                        if (all.TryGetValue(s.Get<Guid>("prestepid"), out prestep))
                        {
                            StepInfo prehas = new StepInfo(s);
                            // The step is registered before its branch is looked up, so even a
                            // step filed under an error node can serve as a predecessor in later
                            // passes.
                            all.Add(prehas.stepid, prehas);

                            string pa = s.Get<string>("prestepanswer");
                            // An empty prestepanswer means the default branch.
                            if (string.IsNullOrEmpty(pa)) pa = "»";
                            // sign in or try againg
                            foreach (var a in prestep.Follow)
                            {
                                if (a.Name == pa)
                                {
                                    a.Follow.Add(prehas);
                                    prehas = null;
                                    tryagain = true;
                                    break;
                                }
                            }
                            // No branch of the predecessor carries the expected answer, so the
                            // step is flagged and hung under an error node added beside the
                            // predecessor's branches instead of being dropped.
                            if (prehas != null)
                            {
                                StepInfo err = new StepInfo("Fehler: Antwort nicht gefunden: '" + pa + "'");
                                err.Error = true;
                                prehas.Error = true;
                                err.Follow.Add(prehas);
                                prestep.Follow.Add(err);
                                tryagain = true;
                            }
                        }
                        if (tryagain == false) counter++;   // für alle weitere Knoten in die Tiefe gehen!
                    }
                }
            }
            StepInfo serr = new StepInfo("Fehler: Vorherigen Schritt nicht gefunden:");
            serr.Error = true;
            // Steps whose predecessor never turned up in any pass are collected under one error
            // node, which is appended to the root only if it holds at least one step.
            foreach (var s in steps)
            {
                // Suchen nach
                if (!all.ContainsKey(s.Get<Guid>("stepid")))
                {
                    StepInfo err = new StepInfo(s);
                    err.Error = true;
                    serr.Follow.Add(err);
                }
            }
            if (serr.Follow.Count > 0) ret.Follow.Add(serr);

            return ret;
        }
    }
}
