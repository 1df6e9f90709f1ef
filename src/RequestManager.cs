/*
 * Keeps the list of pending friend and race requests and tells listeners when new ones arrive.
 * Refresh calls the retrieval delegate given to the constructor with UpdateRequests as its
 * callback, and asks NinjumpAPI for friend status, which comes back through UpdateFriendsStatus.
 * UpdateRequests merges a received batch, skipping purposes already held and signatures already
 * dismissed, and replaces older requests from the same sender and type. It raises events for the
 * newest friend request, the newest race invite and the whole batch. Dismissed signatures are
 * remembered for the life of the manager, so a request removed locally is not added again when the
 * server resends it.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public class RequestManager
{
    public event Action<Request> OnNewFriendRequest;
    public event Action<Request> OnNewRaceInviteRequest;

    public event Action<List<Request>> OnNewRequests;

    public event Action<FriendsCollection> OnFriendsStatusUpdated;

    /// <summary>
    /// Invoked by Refresh with UpdateRequests as the callback; when it is null, Refresh skips
    /// request retrieval.
    /// </summary>
    private Action<Action<List<Request>>> _AsyncRequestRetrieveMethod;

    private List<Request> _Requests;

    /// <summary>
    /// Filters out requests flagged IsDismissed on every access; it returns null only when the
    /// backing list is null.
    /// </summary>
    public List<Request> AllRequests
    {
        get
        {

            if (_Requests == null)
                return null;

            return Util.FilterList(_Requests, r => !r.IsDismissed);
        }
    }

    public List<Request> FriendRequests
    {
        get
        {
            List<Request> frequests = null;

            if (AllRequests != null)
            {
                frequests = Util.FilterList(AllRequests, r => r.Type == "friend");
            }

            return frequests;
        }
    }

    public List<Request> RaceInviteRequests
    {
        get
        {
            List<Request> raceInvites = null;

            if (AllRequests != null)
            {
                raceInvites = Util.FilterList(AllRequests, r => r.Type == "race");
            }
            return raceInvites;
        }
    }

    public int NewRequestCount
    {
        get
        {
            int count = 0;
            if (AllRequests != null)
            {
                count = AllRequests.Count;
            }
            return count;
        }
    }

    /// <summary>
    /// Sorting with SortRequestByCreatedTimeStamp puts the newest first, so index 0 is the latest;
    /// returns null when there are no friend requests.
    /// </summary>
    public Request LatestFriendRequest
    {
        get
        {
            List<Request> fReqs = FriendRequests;
            Request req = null;
            if (fReqs != null && fReqs.Count > 0)
            {
                fReqs.Sort(SortRequestByCreatedTimeStamp);
                req = fReqs[0];
            }
            return req;
        }
    }

    public Request LatestRaceInviteRequest
    {
        get
        {
            List<Request> rinvites = RaceInviteRequests;
            Request req = null;
            if (rinvites != null && rinvites.Count > 0)
            {
                rinvites.Sort(SortRequestByCreatedTimeStamp);
                req = rinvites[0];
            }
            return req;
        }
    }

    public RequestManager(Action<Action<List<Request>>> asyncRequestRetrieveMethod)
    {
        _Requests = new List<Request>();
        this._AsyncRequestRetrieveMethod = asyncRequestRetrieveMethod;
    }

    /// <summary>
    /// Signatures of each dismissed request; UpdateRequests consults it to ignore resends.
    /// </summary>
    private List<string> _DismissedRequests = new List<string>();

    private List<string> _RequestsAcceptedSignatures = new List<string>();

    private bool EnableUpdateFriendsStatus = true;

    /// <summary>
    /// Sends updates request to server
    /// </summary>
    public void Refresh()
    {
        if (_AsyncRequestRetrieveMethod != null)
        {
            _AsyncRequestRetrieveMethod(this.UpdateRequests);
        }

        if (this.EnableUpdateFriendsStatus)
        {
            NinjumpAPI.GetFriendsStatus(this.UpdateFriendsStatus);//updateFriendsList
        }
    }

    //Raise event with the friends list
    public void UpdateFriendsStatus(JsonArray status)
    {
        // The event carries NinjumpAPI.Friends and fires only when that collection exists.
        if (NinjumpAPI.Friends != null)
        {
            if (OnFriendsStatusUpdated != null)
            {
                OnFriendsStatusUpdated(NinjumpAPI.Friends);
            }
        }
    }

    /// <summary>
    /// Dismisses and Removes a list
    /// </summary>
    /// <param name="requests"></param>
    private void DismissRequests(List<Request> requests)
    {
        if (requests != null)
        {
            foreach (Request r in requests)
            {
                DismissRequest(r);
            }
        }
    }

    /// <summary>
    /// Records the signature before removing the request, so it stays suppressed on later updates,
    /// then lets the request raise its own dismissed notification; null is ignored.
    /// </summary>
    private void DismissRequest(Request req)
    {
        if (req != null)
        {
            _DismissedRequests.Add(req.Signature);
            _Requests.Remove(req);
            req.RaiseOnRequestDismissed();
        }
    }

    public void RemoveRequestBySignature(string uniqueSignature)
    {
        // Only the first matching request is dismissed; when nothing matches, null is passed on
        // and DismissRequest ignores it.
        Request sigMatch = Util.FirstOrDefault(_Requests, r => r.Signature == uniqueSignature);
        DismissRequest(sigMatch);
    }

    public void RemoveRequestsBySenderAndType(string senderUsername, string type)
    {
        List<Request> toBeRemoved = Util.FilterList(_Requests, r => r.SenderUsername == senderUsername && r.Type == type);
        DismissRequests(toBeRemoved);
    }

    public void RemoveRaceRequestByRoomName(string roomName)
    {
        List<Request> toBeRemoved = Util.FilterList(_Requests, r => r.Type == "race" && r.RoomName == roomName);
        DismissRequests(toBeRemoved);
    }

    /// <summary>
    /// Updates the request in our list
    /// </summary>
    /// <param name="receviedRequests">Received requests.</param>
    public void UpdateRequests(List<Request> receviedRequests)
    {
        UpdateRequests(receviedRequests, false);
    }

    /// <summary>
    /// A received request counts as new only if no held request shares its Purpose and its
    /// signature was never dismissed. When isIRC is set, a race invite that fails this test still
    /// raises OnNewRaceInviteRequest, while the polled path drops it silently.
    /// </summary>
    public void UpdateRequests(List<Request> receviedRequests, bool isIRC)
    {
        if (receviedRequests == null)
        {
            return;
        }
        List<Request> available = new List<Request>();
        foreach (Request req in receviedRequests)
        {
            if (!Util.Any(_Requests, r => r.Purpose == req.Purpose) && !_DismissedRequests.Contains(req.Signature))
            {
                available.Add(req);
            }
            else if (isIRC && req.Type == "race")
            {
                this.RaiseRaceInviteRequest(req);
            }
        }
        if (available.Count > 0)
        {
            available.Sort(SortRequestByCreatedTimeStamp);//latest items should be on top
            // Runs before AddRange, so it dismisses only previously held requests from the same
            // sender and type, letting the newer one replace them.
            available.ForEach(req => RemoveRequestsBySenderAndType(req.SenderUsername, req.Type));
            _Requests.AddRange(available);
            bool friendReqHandled = false;
            bool raceReqHandled = false;

            // Because the batch is sorted newest first, the first friend request and the first
            // race request met are the latest, and each type raises its event at most once per
            // batch.
            foreach (Request req in available)
            {
                if (req.Type == "friend" && !friendReqHandled)//Notify only for latest
                {
                    this.RaiseNewFriendRequest(req);
                    friendReqHandled = true;
                }
                if (req.Type == "race" && !raceReqHandled)//Notify only for latest
                {
                    this.RaiseRaceInviteRequest(req);
                    raceReqHandled = true;
                }
            }

            this.RaiseNewRequests(available);
        }
    }

    private int SortRequestByCreatedTimeStamp(Request r1, Request r2)
    {
        // Descending by CreatedOnTimeStamp: r1 at 100 and r2 at 200 gives 200.CompareTo(100), a
        // positive value, so r1 sorts after r2.
        int sort = r2.CreatedOnTimeStamp.CompareTo(r1.CreatedOnTimeStamp);//descending order by created timestamp
        return sort;
    }

    public void RaiseNewRequests(List<Request> requests)
    {
        if (OnNewRequests != null)
        {
            OnNewRequests(requests);
        }
    }

    public void RaiseRaceInviteRequest(Request req)
    {
        if (OnNewRaceInviteRequest != null)
        {
            OnNewRaceInviteRequest(req);
        }
    }

    public void RaiseNewFriendRequest(Request req)
    {
        if (OnNewFriendRequest != null)
        {
            OnNewFriendRequest(req);
        }
    }
}
