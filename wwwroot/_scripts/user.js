// Users page (user.aspx): the users; one is edited in the middle frame.
$(document).ready(function () {
    xrmgrid.ListPage('get_grid_user', 'user_edit.aspx');
});
